/*
 * Per-event entry template; a null Severity or Priority and an empty Category leave the
 * BizLogEntry defaults.
 */
namespace PelsaRex.LibX.Core.Logging;

public class BizLogEntryCreateInfo
{
    public int? Severity;
    public int? Priority;
    public string Category = string.Empty;
    public string Message = string.Empty;
    public string Title = string.Empty;
}
