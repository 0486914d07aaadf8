namespace PelsaRex.LibX.Core.Threading;

/// <summary>
/// Initialize value at first visiting
/// <para>Thread Safety: Factory will only execute once under concurrent calls</para>
/// </summary>
/// <typeparam name="T"></typeparam>
public sealed class AsyncValue<T>: IResettable
{
	private readonly object _lock = new();
	private Task<T>? _task;

	/// <summary>
	/// Get or create T object
	/// </summary>
	/// <returns></returns>
	public Task<T> GetOrCreateAsync(Func<Task<T>> factory)
	{
		// Fast path with no lock once a task has been stored.
		var oldTask = Volatile.Read(ref _task);
		if (oldTask != null) return oldTask;

		lock (_lock)
		{
			if (_task != null) return _task;

			try
			{
				var created = factory();
				Task<T>? continuation = null;

				// Callers get the continuation, not the factory's task, so a failure can clear the
				// slot and the next call runs the factory again.
				continuation = created.ContinueWith(t => 
				{
					if (t.IsFaulted || t.IsCanceled)
					{
						// Clear failed task for retry
						lock (_lock)
						{
							// Clears the slot only if it still holds this continuation, so a Reset
							// followed by a newer task is not wiped out.
							if (_task == continuation) _task = null;
						}
					}
					return t.GetAwaiter().GetResult();
				}, TaskScheduler.Default);

				_task = continuation;
				return _task;
			}
			catch
			{
				// A synchronous throw from the factory leaves the slot empty so a later call can
				// retry.
				_task = null;
				throw;
			}
		}
	}

	/// <inheritdoc cref="IResettable.IsInitialized"/>
	public bool IsInitialized => Volatile.Read(ref _task) != null;

	/// <summary>
	/// Destory
	/// </summary>
	public void Reset()
	{
		lock (_lock)
		{
			_task = null;
		}
	}

	public T? TryGetValue()
	{
		var t = Volatile.Read(ref _task);
		// Returns default while the value is pending or has failed; this never blocks.
		return t?.IsCompletedSuccessfully == true ? t.Result : default;
	}

}
