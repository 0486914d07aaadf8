using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PelsaRex.LibX.Console
{
    /// <summary>
    /// A console program run as a hosted service. Once the host has started, RunAsync runs; its
    /// result becomes the process exit code and the application stops.
    /// </summary>
    public abstract class Application(IHostApplicationLifetime appLifetime, ILogger logger) : IHostedService
    {
        /// <summary>
        /// The exit code when RunAsync throws.
        /// </summary>
        private const int UnhandledErrorExitCode = -1;

        private Task? Running;

        protected abstract Task<int> RunAsync(CancellationToken cancelToken = default);

        public Task StartAsync(CancellationToken cancellationToken)
        {
            appLifetime.ApplicationStarted.Register(() => Running = Task.Run(RunAndStopAsync));
            return Task.CompletedTask;
        }

        private async Task RunAndStopAsync()
        {
            try
            {
                Environment.ExitCode = await RunAsync(appLifetime.ApplicationStopping).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logger.LogError(e, "The application failed: {Message}", e.Message);
                Environment.ExitCode = UnhandledErrorExitCode;
            }
            finally
            {
                appLifetime.StopApplication();
            }
        }

        /// <summary>
        /// Waits for RunAsync to end, as long as the host allows.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken) =>
            Running?.WaitAsync(cancellationToken) ?? Task.CompletedTask;
    }
}
