namespace PelsaRex.LibX.Core;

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
