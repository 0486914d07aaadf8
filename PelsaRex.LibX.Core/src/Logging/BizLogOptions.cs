/*
 * Process-wide logging defaults; agents copy MissingEventIdAction when they are constructed, and
 * by default an unknown event id throws.
 */
namespace PelsaRex.LibX.Core.Logging;

/// <summary>
/// 這是Logging功能的參數設定值
/// </summary>
public class BizLogOptions
{
    public static BizLogOptions Default { get; set; } = new();

    /// <summary>
    /// 當指定了EventId，但不存在於ConfigBizLogEntries，則會如何處理
    /// </summary>
    public MissingEventIdAction MissingEventIdAction { get; set; } = MissingEventIdAction.ThrowException;
}
