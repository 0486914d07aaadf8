using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace PelsaRex.LibX.Console
{
    public static class HostApplicationBuilderExtensions
    {
        /// <summary>
        /// Builds the host, hands its services to ServiceProvider.Default and runs it until the
        /// application stops. The host's own start and stop status lines are suppressed.
        /// </summary>
        public static Task RunConsoleXAsync(this HostApplicationBuilder builder)
        {
            builder.Services.Configure<ConsoleLifetimeOptions>(options => options.SuppressStatusMessages = true);
            var host = builder.Build();
            PelsaRex.LibX.Core.ServiceProvider.Default = host.Services;
            return host.RunAsync();
        }
    }
}
