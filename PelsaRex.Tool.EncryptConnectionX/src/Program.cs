/*
 * Reads the config file path from the first command-line argument; with no arguments it prints
 * usage and exits before any host is built. Otherwise it builds a generic host and registers the
 * StartupOptions as a singleton so App's constructor can receive it. It sets the console log
 * format, adds App as a hosted service and runs the host through RunConsoleXAsync.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PelsaRex.LibX.Console;
using PelsaRex.LibX.Console.Logging;


namespace PelsaRex.Tool.EncryptConnectionX
{
    /// <summary>
    /// Startup Options.
    /// </summary>
    internal class StartupOptions
    {
        /// <summary>
        /// Configuration File.
        /// </summary>
        public required string ConfigFile { set; get; }
    }

    internal class Program
    {
        /// <summary>
        /// Program entry point.
        /// </summary>
        /// <param name="args">Command line.</param>
        private static async Task Main(string[] args)
        {
            // Do not assign or Error setting.
            var startup = ParseArguments(args);
            // ParseArguments returns null only when no arguments are given.
            if (startup == null)
            {
                ShowHelp();
                return;
            }

            var builder = Host.CreateApplicationBuilder(args);

            // This must be registered before the host is built, or App cannot be constructed from
            // the container.
            builder.Services.AddSingleton(startup);

            ConfigureLogging(builder.Logging, builder.Configuration);

            ConfigureServices(builder.Services, builder.Configuration);

            await builder.RunConsoleXAsync();
        }

        private static void ConfigureLogging(ILoggingBuilder loggingBuilder, ConfigurationManager cfgManager)
        {
            loggingBuilder.UseStdConsoleFormat();
        }

        private static void ConfigureServices(IServiceCollection services, ConfigurationManager cfgManager)
        {
            services.AddHostedService<App>();
        }

        private static StartupOptions? ParseArguments(string[] args)
        {
            // Only args[0] is used and any further arguments are ignored; an empty string passes
            // here but is caught by RunAsync's IsNullOrEmpty check.
            if (args.Length == 0)
            {
                return null;
            }

            var options = new StartupOptions
            {
                ConfigFile = args[0]
            };

            return options;
        }

        private static void ShowHelp()
        {
            Console.WriteLine("Usage: EncryptConnectionX.exe configFileName");
            Console.WriteLine();
        }
    }
}
