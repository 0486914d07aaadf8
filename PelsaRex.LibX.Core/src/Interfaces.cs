using System.Diagnostics.CodeAnalysis;

namespace PelsaRex.LibX.Core;
public interface IMemberInfo
{
    void SetValue(object? objValue, object? value);

    [return: MaybeNull]
    T GetValue<T>(object? objValue);
}

/// <summary>
/// Look up data from key.
/// </summary>
public interface IForwardLookup
{
    /// <summary>
    /// Look up data from key.
    /// </summary>
    /// <param name="key">Input key.</param>
    /// <param name="dataValue">Output data.</param>
    /// <returns>return false if cannot find target.</returns>
    bool Lookup(object? key, out object? dataValue);
}

public interface ILookup : IForwardLookup
{
    /// <returns>return false if cannot find target.</returns>
    bool ReverseLookup(object? dataValue, out object? key);
}

/// <summary>
/// If an object has ForwardLookup property.
/// </summary>
public interface IForwardLookupable
{
    IForwardLookup? ForwardLookup { get; }
}

public interface IResettable
{
    /// <summary>
    /// Reset to initial state.
    /// </summary>
    public void Reset();
}

public interface IScopeAccessorProvider<T>
{
    IScopeAccessor<T> Current { get; }
}

public interface IScopeAccessor<T>
{
    T Current { get; set; }
}

public enum PrivilegeResult: int
{
    DontCare = -1,
    Reject = 0,
    Permit = 1
}

public interface IPrivilegePriority
{
    int Priority { get; }
}

public interface IPrivilegeRule
{
    Task<PrivilegeResult> EvaluateAsync(object person, object privilegeObject, object? action, IList<string>? violateMessages = default, CancellationToken cancelToken = default);
}

public interface ITransactionControl
{
    void BeginTransaction();

    void Commit();

    void Rollback();

    bool InTransaction { get; }

    /// <summary>
    /// Actual committed by database, not just invoking Commit
    /// </summary>
    event EventHandler Committed;

    /// <summary>
    /// Actual rollbacked by database, not just invoking Rollback
    /// </summary>
    event EventHandler Rollbacked;
}

/// <summary>
/// 登入使用者的識別碼 (PK)
/// </summary>
/// <remarks>
/// 因為要考慮跨 Process 檢查, instance 在 SPA HTTP Request 模式下不見得會重複用到
/// </remarks>
public interface ILoginUser
{
    string Account { get; }
}

public interface ILoginUser2 : ILoginUser
{
    object PK { get; }
}

public interface ISessionKeeper
{
    Task Keep();
}

public interface ILoginSessionInfo
{
    int? ExpireMinute { get; }
}

public interface ILoginSystem
{
    ILoginUser? CurrentUser { get; }
    event EventHandler<LoginUserChangedEventArgs> UserChanged;
    Task LoginAsync(ILoginUser user, CancellationToken cancelToken = default);
    Task LogoutAsync(CancellationToken cancelToken = default);
    Task RestoreUserAsync(ILoginUser user, CancellationToken cancelToken = default);
}

/// <summary>
/// For BizLogger called.
/// </summary>
public interface ILoginBizLogger
{
    Task LogLoginFailureAsync(string account, CancellationToken cancelToken = default);
    Task LogVerifyCodeErrorAsync(string account, string userCode, CancellationToken cancelToken = default);
    Task LogReleaseFailureAsync(string account, CancellationToken cancelToken = default);
    Task LogReverifyFailureAsync(string account, CancellationToken cancelToken = default);
    Task LogLoginAsync(string account, CancellationToken cancelToken = default);
    Task LogLogoutAsync(string account, CancellationToken cancelToken = default);
    Task LogTimeoutLogoutAsync(string account, CancellationToken cancelToken = default);
    Task LogUserRestoreAsync(string account, CancellationToken cancelToken = default);
}
