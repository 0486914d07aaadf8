/*
 * Shape bound from configuration by FileLoggerExtensions; an empty Path means no file logger gets
 * registered.
 */
using Microsoft.Extensions.Logging;

namespace PelsaRex.LibX.Core.Logging;

public class FileLoggerConfig
{
    public bool Append { get; set; } = true;
    public string? Path { get; set; }
    public long FileSizeLimitBytes { get; set; }
    public int MaxRollingFiles { get; set; }
    public LogLevel MinLevel { get; set; }
}
