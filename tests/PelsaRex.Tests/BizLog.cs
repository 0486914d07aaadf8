using PelsaRex.LibX.Core.Logging;

namespace PelsaRex.Tests;

/// <summary>
/// Test helpers: a business logger that keeps what it is given, and agents enabled with it the way
/// the library's caller enables them.
/// </summary>
public class RecordingBizLogger : IBizLogger
{
    public List<BizLogEntry> Entries { get; } = [];

    public Task WriteAsync(BizLogEntry logEntry, CancellationToken cancelToken = default)
    {
        lock (Entries) Entries.Add(logEntry);
        return Task.CompletedTask;
    }

    public static IBizLogAgentEnabler Enabler(RecordingBizLogger logger, params (int Id, string Message)[] events) =>
        new BizLogAgent.Enabler(logger, new BizLogEntryCreator(
            events.ToDictionary(e => e.Id, e => new BizLogEntryCreateInfo { Message = e.Message })));
}
