/*
 * Defines lock handlers built on one pattern: a Monitor lock within one process, a named Mutex
 * across processes, a SemaphoreSlim lock that can be awaited, and a no-op handler. Each real
 * handler keeps its own count of enters minus exits, so CheckLockBalance can throw
 * LockUnbalanceException when they don't match. LockTimeoutException puts the handler's resource
 * name into its message. LockHandlerLocker enters a handler when it is built and exits it when it
 * is disposed, so it can be used in a using block.
 */
namespace PelsaRex.LibX.Core.Threading;

public class LockTimeoutException : TimeoutException
{
	/// <summary>
	/// Without a handler, a null message is passed to the base exception.
	/// </summary>
	public LockTimeoutException(ILockHandlerBase? lockHandler = null)
		: base(lockHandler is not null ? 
			string.Format(PelsaRex.LibX.Core.Resources.Strings.LockTimeout, lockHandler.ResourceName) : null)
	{
	}
}


public class LockUnbalanceException: Exception
{
	public LockUnbalanceException(ILockHandlerBase? lockHandler = null)
		: base(lockHandler is not null ?
			string.Format(PelsaRex.LibX.Core.Resources.Strings.LockUnbalance, lockHandler.ResourceName) : null)
	{
	}
}

public class LockHandlerLocker: IDisposable
{
	private readonly ILockHandler LockHandler;
	public LockHandlerLocker(ILockHandler lockHandler)
	{
		LockHandler = lockHandler;
		// Entering in the constructor means a throwing Enter leaves no object, so a using block
		// never calls Exit for it.
		LockHandler.Enter();
	}

	#region IDisposable
	/// <summary>
	/// Explicit implementation, so Exit runs only through IDisposable, as at the end of a using
	/// block.
	/// </summary>
	void IDisposable.Dispose()
	{
		LockHandler.Exit();
	} 
	#endregion
}

/// <summary>
/// Never blocks: every enter succeeds at once and Exit does nothing. Default and AsyncDefault hand
/// out one shared instance.
/// </summary>
public class DummyLockHandler : ILockHandler, IAsyncLockHandler
{
	public object SyncRoot { get; set; } = new object();

	#region
	void ILockHandler.Enter()
	{ }
	#region ILockHandler

	public void Exit()
	{ }

	Task IAsyncLockHandler.EnterAsync(CancellationToken cancelToken)
	{
		return Task.CompletedTask;
	}

	public bool TryEnter()
	{
		return true;
	}

	bool ILockHandler.TryEnter(TimeSpan timespan)
	{
		return true;
	}

	Task<bool> IAsyncLockHandler.TryEnterAsync(TimeSpan timespan, CancellationToken cancellationToken)
	{
		return Task.FromResult(true);
	}

	public bool IsBlocked => false;

	public string ResourceName => string.Empty;
	#endregion
	public void CheckLockBalance()
	{ }

	private static readonly DummyLockHandler m_Default = new DummyLockHandler();
	public static ILockHandler Default => m_Default;
	public static IAsyncLockHandler AsyncDefault => m_Default;
	#endregion
}

/// <summary>
/// Single-Process lock
/// </summary>
public class MonitorLockHandler : ILockHandler
{
	private readonly object m_SyncRoot;
	/// <inheritdoc/>
	public string ResourceName { get; } = string.Empty;
	/// <summary>
	/// Changes only while the lock is held: Enter increments after acquiring and Exit decrements
	/// before releasing. Monitor is reentrant, so two nested Enter calls give 2.
	/// </summary>
	private int LockCount = 0;

	/// <summary>
	/// Create a new instance of <see cref="MonitorLockHandler"/>
	/// </summary>
	/// <param name="syncRoot"></param>
	/// <param name="resourceName"></param>
	public MonitorLockHandler(object syncRoot, string resourceName)
	{
		m_SyncRoot = syncRoot;
		ResourceName = resourceName;
	}

	/// <summary>
	///  Create a new instance of <see cref="MonitorLockHandler"/>
	/// </summary>
	/// <param name="syncRoot"></param>
	public MonitorLockHandler(object syncRoot): this(syncRoot, string.Empty)
	{ }

	/// <inheritdoc cref="MonitorLockHandler(object)"/>
	public MonitorLockHandler() : this(new object(), string.Empty)
	{ }

	/// <inheritdoc/>
	public object SyncRoot => m_SyncRoot;

	/// <inheritdoc/>
	public void Enter()
	{
		Monitor.Enter(SyncRoot);
		LockCount++;
	}

	/// <inheritdoc/>
	public void Exit()
	{
		// If Monitor.Exit throws, for example because this thread does not own the lock, the
		// decrement is undone before rethrowing.
		LockCount--;
		try { Monitor.Exit(SyncRoot); }
		catch { LockCount++; throw; }
	}

	/// <inheritdoc/>
	public bool TryEnter()
	{
		var result = Monitor.TryEnter(SyncRoot);
		if (result) LockCount++;
		return result;
	}

	/// <inheritdoc/>
	public bool TryEnter(TimeSpan timeSpan)
	{
		var result = Monitor.TryEnter(SyncRoot, timeSpan);
		if (result) LockCount++;
		return result;
	}

	/// <inheritdoc/>
	public bool IsBlocked
	{
		get
		{
			// Probes by taking and releasing the lock without waiting. Because the lock is
			// reentrant, the thread that owns it sees false.
			if (TryEnter())
			{
				Exit();
				return false;
			}
			else
			{
				return true;
			}
		}
	}

	/// <inheritdoc/>
	public void CheckLockBalance()
	{
		// Any nonzero count fails the check; for example, one Enter without an Exit leaves 1.
		if (LockCount != 0)
		{
			throw new LockUnbalanceException(this);
		}
	}
}

/// <summary>
/// System-wide lock
/// </summary>
public class MutexLockHandler : ILockHandler
{
	private readonly Mutex m_SyncRoot;
	public MutexLockHandler(string resourceName)
	{
		// A named mutex, created without initial ownership, so handlers with the same name in any
		// process share one lock.
		m_SyncRoot = new Mutex(false, resourceName);
		ResourceName = resourceName;
	}
	public object SyncRoot => m_SyncRoot;

	private int LockCount = 0;
	public void Enter()
	{
		m_SyncRoot.WaitOne();
		LockCount++;
	}

	public void Exit()
	{
		LockCount--;
		// A failed release restores the count before rethrowing, as in the Monitor handler.
		try { m_SyncRoot.ReleaseMutex(); }
		catch { LockCount++; throw; }
	}

	public bool TryEnter()
	{
		var result = m_SyncRoot.WaitOne(0);
		if (result) LockCount++;
		return result;
	}

	public bool TryEnter(TimeSpan timeSpan)
	{
		var result = m_SyncRoot.WaitOne(timeSpan);
		if (result) LockCount++;
		return result;
	}

	public bool IsBlocked
	{
		get
		{
			if (TryEnter())
			{
				Exit();
				return false;
			}
			else
			{
				return true;
			}
		}
	}

	public string ResourceName { get; }
	public void CheckLockBalance()
	{
		if (LockCount != 0)
		{
			throw new LockUnbalanceException(this);
		}
	}
}

public class AsyncLockHandler : IAsyncLockHandler
{
	private readonly SemaphoreSlim m_SyncRoot;
	public AsyncLockHandler(string resourceName)
	{
		// Initial and maximum count of one give a single holder at a time. A Release beyond that
		// throws, and Exit's catch then restores the count.
		m_SyncRoot = new SemaphoreSlim(1, 1);
		ResourceName = resourceName;
	}
	public object SyncRoot => m_SyncRoot;

	private int LockCount = 0;
	public async Task EnterAsync(CancellationToken cancelToken = default)
	{
		// The count rises only after the wait completes; a cancelled wait throws and leaves the
		// count unchanged.
		await m_SyncRoot.WaitAsync(cancelToken).ConfigureAwait(false);
		LockCount++;
	}

	public void Exit()
	{
		LockCount--;
		try { m_SyncRoot.Release(); }
		catch { LockCount++; throw; }
	}

	public bool TryEnter()
	{
		var result = m_SyncRoot.Wait(0);
		if (result) LockCount++;
		return result;
	}

	public async Task<bool> TryEnterAsync(TimeSpan timeout, CancellationToken cancelToken = default)
	{
		// On timeout the result is false and the count is left as it was.
		var result = await m_SyncRoot.WaitAsync(timeout, cancelToken).ConfigureAwait(false);
		if (result) LockCount++;
		return result;
	}

	public bool IsBlocked
	{
		get
		{
			// SemaphoreSlim is not reentrant, so a caller that already holds this lock sees true.
			if (TryEnter())
			{
				Exit();
				return false;
			}
			else
			{
				return true;
			}
		}
	}

	public string ResourceName { get; }
	public void CheckLockBalance()
	{
		if (LockCount != 0)
		{
			throw new LockUnbalanceException(this);
		}
	}
}
