/*
 * Appends lines of text to a log file, and holds a lock around each write. The lock is an
 * in-process monitor or, when cross-process sync is asked for, a mutex named from the path. Each
 * write takes the lock, resolves the path with the current time, creates the folder, opens the
 * file for append, runs the write action and closes the file again. When built from an options
 * monitor, later changes update Enabled and LogFile only; the lock and the encoding keep the
 * values they had at construction.
 */
using System.Text;

namespace PelsaRex.LibX.Core.Logging;
/// <summary>
/// Default logger implementation for log files. Logs to log file defined by LogFile property.
/// </summary>
public class LogFileSystem : ILogSystem, IDisposable
{
    private readonly Threading.ILockHandler LockHandler;
    public LogFileSystem(string logFile, bool syncCrossProcess = false)
    {
        if (logFile == null || logFile.Length == 0)
        {
            #pragma warning disable CS0618 
            // A null or empty path falls back to the entry assembly's path with a Log extension;
            // if no location is available, Path.ChangeExtension returns empty, and GetStreamWriter
            // then drops every write.
            LogFile = Path.ChangeExtension(AssemblyHelp.EntryAssembly.Value?.Location ?? string.Empty, "Log");
            #pragma warning restore CS0618
        }
        else
        {
            LogFile = logFile;
        }

        if (syncCrossProcess == false)
        {
            LockHandler = new Threading.MonitorLockHandler(this, LogFile);
        }
        else
        {
            // Directory separators are replaced so the whole path forms one mutex name, e.g.
            // C:\logs\a.log becomes C:_logs_a.log.
            LockHandler = new Threading.MutexLockHandler(LogFile.Replace(Path.DirectorySeparatorChar, '_'));
        }
    }

    public class ConfigOptions
    {
        public bool SyncCrossProcess { get; set; } = false;

        public Encodings Encoding { get; set; } = Encodings.Default;

        public bool? Enabled { get; set; } = null;

        public string LogFile { get; set; } = string.Empty;
    }

    public enum Encodings
    {
        Default = 0,
        ASCII = 1,
        UTF8 = 2,
        Unicode = 3,
    }

    protected Encoding Encoding { get; set; } = Encoding.Default;

    [System.Diagnostics.CodeAnalysis.StringSyntax("DateTimeFormat")]
    public string TimestampFormat { get; set; } = "yyyy/MM/dd HH:mm:ss";

    private static Encoding GetEncoding(Encodings encoding)
    {
        return encoding switch
        {
            Encodings.Default => Encoding.Default,
            Encodings.Unicode => Encoding.Unicode,
            Encodings.ASCII => Encoding.ASCII,
            Encodings.UTF8 => Encoding.UTF8,
            _ => Encoding.Default
        };
    }

    void SyncOption(ConfigOptions options)
    {
        this.Enabled = options.Enabled;
        // An empty path keeps the current file, the default one when none was set.
        this.LogFile = string.IsNullOrEmpty(options.LogFile) ? this.LogFile : options.LogFile;
    }

    public LogFileSystem(Microsoft.Extensions.Options.IOptionsMonitor<ConfigOptions> options)
        : this(options.CurrentValue.LogFile, options.CurrentValue.SyncCrossProcess)
    {
        this.Encoding = GetEncoding(options.CurrentValue.Encoding);

        // Only Enabled and LogFile follow later changes, through SyncOption.
        options.OnChangeDebounced(setting =>
        {
            SyncOption(setting);
        });
    }

    public string LogFile { get; private set; }

    public bool? Enabled { get; set; } = null;

    protected virtual void LogMessage(string message, TextWriter writer)
    {
        // Add the timestamp if necessary
        if (!string.IsNullOrEmpty(TimestampFormat))
        {
            // The time is local, so with the default format a line reads as the timestamp, then "
            // | ", then the message.
            writer.Write(DateTime.Now.ToString(TimestampFormat));
            writer.Write(" | ");
        }
        writer.WriteLine(message);
    }

    private StreamWriter? GetStreamWriter()
    {
        // A null Enabled counts as enabled; only an explicit false stops writing.
        if (string.IsNullOrEmpty(LogFile) || (Enabled != null && Enabled.Value == false))
        {
            return null;
        }

        var target = FileHelp.ConvertFilePattern(LogFile, DateTime.Now);

        //确保目录存在，否则会抛出异常
        var logDir = System.IO.Path.GetDirectoryName(target)!;

        // GetDirectoryName gives an empty string for a bare file name, and the file then goes to
        // the working directory.
        if (!string.IsNullOrEmpty(logDir))
        {
            Directory.CreateDirectory(logDir);
        }

        return new StreamWriter(target, true, Encoding);
    }

    protected void LogRecord(Action<StreamWriter> writeAction)
    {
        // The lock covers opening, writing and closing, so concurrent writers neither interleave
        // lines nor collide when they open the file.
        using (new Threading.LockHandlerLocker(LockHandler))
        {
            using (var writer = GetStreamWriter())
            {
                if (writer != null)
                {
                    writeAction(writer);
                }
            }
        }
    }

    /// <summary>
    /// Logs the given message to the log file.
    /// </summary>
    /// <param name="message">Message text</param>
    public void WriteLog(string message)
    {
        LogRecord(writer =>
        {
            LogMessage(message, writer);
        });
    }

    /// <summary>
    /// Logs the given collection of messages to the log file.
    /// </summary>
    /// <param name="messages">Message text collection</param>
    public void WriteLogs(IEnumerable<string> messages)
    {
        // All messages share one lock and one open file, so a batch stays together in the log.
        LogRecord(writer =>
        {
            foreach (string message in messages)
            {
                LogMessage(message, writer);
            }
        });
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            // The lock handler is released only on an explicit Dispose; the finalizer path only
            // marks the object as disposed.
            if (disposing)
            {
                (LockHandler as IDisposable)?.Dispose();
            }

            disposedValue = true;
        }
    }

    private bool disposedValue;

    ~LogFileSystem()
    {
        Dispose(false);
    }

    void IDisposable.Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
