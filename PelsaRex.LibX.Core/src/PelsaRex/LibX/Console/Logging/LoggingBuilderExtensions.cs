using Microsoft.Extensions.Logging;

namespace PelsaRex.LibX.Console.Logging
{
    public static class LoggingBuilderExtensions
    {
        /// <summary>
        /// The console logger writes one line an entry: time, level, category and message.
        /// </summary>
        public static ILoggingBuilder UseStdConsoleFormat(this ILoggingBuilder builder)
        {
            return builder.AddSimpleConsole(options =>
            {
                options.SingleLine = true;
                options.TimestampFormat = "yyyy-MM-dd HH:mm:ss ";
            });
        }
    }
}
