/*
 * Defines business-log event ids and the contracts for building and writing business log entries.
 * IBizLogEntryCreator turns an event id into a BizLogEntry, with a MissingEventIdAction chosen for
 * unknown ids, and IBizLogger writes the entry asynchronously. Other interfaces let objects supply
 * JSON or text for a log entry and let a log system accept messages.
 */
using System.Text.Json;

namespace PelsaRex.LibX.Core.Logging;

public static class BizLogDefines
{
    /// <summary>
    /// Ids are grouped under base values: each member ending in Id starts a group and its events
    /// follow it, so UserLogin 10001 is UserActionId plus one.
    /// </summary>
    public enum EventIds : int
    {
        /*************************
         * 0~4999 System Events *
         *************************/
        SystemInformationId = 0,
        ApplicationStart = 1,
        ApplicationStop = 2,

        /* System Error */
        SystemErrorId = 5000,
        UnhandledException = 5001,
        ViolateLicense = 5002,
        SessionRecycle = 5003,
        CodeSignError = 5004,

        /*********************************
         * 10000~39999 Application Event *
         *********************************/

        UserActionId = 10000,

        /* 使用者操作記錄 */
        UserLogin = 10001,
        UserLogout = 10002,
        UserLoginFailure = 10003,
        UserTimeoutLogout = 10004,
        UserLoginVerifyCodeError = 10005,
        UserReleaseLockFailure = 10006,
        UserReverifyFailure = 10007,
        ModuleId = 20000,
        ApplicationId = 40000,
    }

}

public interface ILogJsonProvider
{
    string GetLogJson(JsonSerializerOptions option);
}

public interface ILogSystem
{
    void WriteLog(string message);
    void WriteLogs(IEnumerable<string> messages);
}

public interface ILogTextProvider
{
    string[] GetLogTexts();
}

/// <summary>
/// Define behavior when specified event id is not existed.
/// </summary>
public enum MissingEventIdAction : int
{
    ReturnNull,      // Return null object (inavlid object)
    ReturnGeneral,   // Return general log object.
    ThrowException   // Throw Excepiton
}

/// <summary>
/// Severities start at 1, so a default Severities value of 0 matches no named member.
/// </summary>
public enum Severities : int
{
    Information = 1,
    Warning = 2,
    Error = 3
}

public interface IBizLogEntryCreator
{
    /// <summary>
    /// The event id is a plain int, so ids outside EventIds reach the creator and are handled by
    /// missingAction.
    /// </summary>
    BizLogEntry CreateLogEntry(int eventId, MissingEventIdAction missingAction);
}

public interface ICategoryNameProvider
{
    string GetName(Type type);
}

public interface IBizLogger
{
    Task WriteAsync(BizLogEntry logEntry, CancellationToken cancelToken = default);
}

public interface IBizLogAgentEnabler
{
    /// <summary>
    /// Returns the same type T it receives, so callers keep their derived BizLogAgent type.
    /// </summary>
    T Enable<T>(T agent) where T: BizLogAgent;
}
