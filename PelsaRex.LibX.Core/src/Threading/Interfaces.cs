namespace PelsaRex.LibX.Core.Threading;

/// <summary>
/// Every Exit must follow a successful Enter, EnterAsync or TryEnter; CheckLockBalance throws when
/// the counts do not match.
/// </summary>
public interface ILockHandlerBase
{
    /// <summary>
    /// Resource for lock balance counting for traceability.
    /// </summary>
    object SyncRoot { get; }

    /// <summary>
    /// Release the lock, before use, you have to acquire lock by Enter or AsyncEnter first.
    /// </summary>
    void Exit();

    /// <summary>
    /// Try enter, but not block.
    /// </summary>
    bool TryEnter();

    /// <summary>
    /// True if lock is on.
    /// </summary>
    bool IsBlocked { get; }
 
    /// <summary>
    /// The resource name you want to lock
    /// </summary>
    string ResourceName { get; }

    /// <summary>
    /// If lock is not balance, exception will be throwed.
    /// The function will be invoked when dispose lock-gateway.
    /// </summary>
    void CheckLockBalance();
}

/// <summary>
/// For synchronous action
/// </summary>
public interface ILockHandler : ILockHandlerBase
{
    /// <summary>
    /// Acquire lock and block.
    /// </summary>
    void Enter();


    /// <summary>
    /// Try to hold lock tith timeout.
    /// </summary>
    /// <param name="timespan">Throw TimeoutException if cannot acquire locker in timespan.</param>
    bool TryEnter(TimeSpan timespan);
}


/// <summary>
/// For asynchronous action
/// </summary>
public interface IAsyncLockHandler : ILockHandlerBase
{
    /// <summary>
    /// Acquire lock and block.
    /// </summary>
    Task EnterAsync(CancellationToken cancelToken = default);

    /// <summary>
    /// Try to hold lock tith timeout.
    /// </summary>
    /// <param name="timespan">Throw TimeoutException if cannot acquire locker in timespan.</param>
    Task<bool> TryEnterAsync(TimeSpan timespan, CancellationToken cancellationToken = default);
}
