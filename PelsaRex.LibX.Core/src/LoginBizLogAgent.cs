/*
 * Turns each login-system event into a business-log entry. Every public method picks an event id
 * and hands the account, plus the user code for a verify error, to LogAsync, which passes them as
 * one argument list to the base DoLoggingActionAsync. The two overrides are hooks that get that
 * same list: InitLogEntryProperties takes the account from it, and InitMessage fills the event's
 * message token from it by position. The constructor enables the agent before any logging call can
 * be made.
 */
using PelsaRex.LibX.Core.Logging;

namespace PelsaRex.LibX.Core;

/// <summary>
/// Writes the login system's events to the business log. Built by DI, it enables itself with the
/// container's IBizLogAgentEnabler; without one it writes nothing.
/// </summary>
public class LoginBizLogAgent : BizLogAgent, ILoginBizLogger
{
    public LoginBizLogAgent(IBizLogAgentEnabler? enabler = null)
    {
        enabler?.Enable(this);
    }

    /// <summary>
    /// args[0] is always the account.
    /// </summary>
    protected override void InitLogEntryProperties(int eventId, BizLogEntryProperties properties, IReadOnlyList<object> args)
    {
        // The base sets its properties first and the account is assigned afterwards, so the
        // account set here is the value the entry keeps.
        base.InitLogEntryProperties(eventId, properties, args);
        // A null account gives a null LoginAccount instead of throwing.
        properties.LoginAccount = args[0]?.ToString();
    }

    protected override string InitMessage(int eventId, string messageToken, IReadOnlyList<object> args)
    {
        // The spread copies the read-only list into the object array that string.Format needs. For
        // example, the token "{0}: {1}" with args "ann" and "123" gives "ann: 123". A token that
        // names an index past the end of the list throws FormatException.
        return string.Format(messageToken, [.. args]);
    }

    /// <summary>
    /// The event id is cast to int to match the base's event ids. With params, each caller passes
    /// one or two values with no array of its own.
    /// </summary>
    private Task LogAsync(BizLogDefines.EventIds eventId, CancellationToken cancelToken, params object[] args)
    {
        return DoLoggingActionAsync((int)eventId, args, cancelToken);
    }

    public Task LogLoginFailureAsync(string account, CancellationToken cancelToken = default)
        => LogAsync(BizLogDefines.EventIds.UserLoginFailure, cancelToken, account);

    /// <summary>
    /// The user code becomes args[1], so a message token can show it as {1}.
    /// </summary>
    public Task LogVerifyCodeErrorAsync(string account, string userCode, CancellationToken cancelToken = default)
        => LogAsync(BizLogDefines.EventIds.UserLoginVerifyCodeError, cancelToken, account, userCode);

    public Task LogReleaseFailureAsync(string account, CancellationToken cancelToken = default)
        => LogAsync(BizLogDefines.EventIds.UserReleaseLockFailure, cancelToken, account);

    public Task LogReverifyFailureAsync(string account, CancellationToken cancelToken = default)
        => LogAsync(BizLogDefines.EventIds.UserReverifyFailure, cancelToken, account);

    public Task LogLoginAsync(string account, CancellationToken cancelToken = default)
        => LogAsync(BizLogDefines.EventIds.UserLogin, cancelToken, account);

    public Task LogLogoutAsync(string account, CancellationToken cancelToken = default)
        => LogAsync(BizLogDefines.EventIds.UserLogout, cancelToken, account);

    public Task LogTimeoutLogoutAsync(string account, CancellationToken cancelToken = default)
        => LogAsync(BizLogDefines.EventIds.UserTimeoutLogout, cancelToken, account);

    public Task LogUserRestoreAsync(string account, CancellationToken cancelToken = default)
        => LogAsync(BizLogDefines.EventIds.UserLogin, cancelToken, account);
}
