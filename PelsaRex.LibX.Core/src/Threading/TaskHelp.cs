using System.Globalization;
using System.Threading.Tasks;
using PelsaRex.LibX.Core.Globalization;

namespace PelsaRex.LibX.Core.Threading;

public static class TaskHelp
{
	internal class ChainInfos
	{
		public CultureInfo? CurrentCulture;
		public CultureInfo? CurrentUICulture;
	}
	internal static ChainInfos Capture()
	{
		return new ChainInfos
		{
			CurrentCulture = Thread.CurrentThread.CurrentCulture,
			CurrentUICulture = Thread.CurrentThread.CurrentUICulture
		};
	}

	internal static void Restore(ChainInfos infos)
	{
		var Current = Thread.CurrentThread;

		// Only non-null cultures are applied, so the thread keeps its own culture for any value
		// that was not captured.
		if (infos?.CurrentCulture is not null) Current.CurrentCulture = infos.CurrentCulture;
		if (infos?.CurrentUICulture is not null) Current.CurrentUICulture = infos.CurrentUICulture;
	}

	public static async Task<T> Convert<T>(Task<object> task)
	{
		// The cast throws InvalidCastException when the result is not a T.
		return (T)await task.ConfigureAwait(false);
	}

	/// <summary>
	/// Create a new linked CancellationTokenSource with a timeout, and the linked tokens can use Dispose.
	/// </summary>
	/// <param name="timeout">The time span to wait before cancelling this source.</param>
	/// <param name="timeoutToken">Out: The token that will be used for the timeout cancellation.</param>
	/// <param name="otherToken">Optional: Another token to link with this token source.</param>
	/// <returns>A new CancellationTokenSource that can be used to link multiple tokens together.</returns>
	public static CancellationTokenSource CreateLinkedSource(TimeSpan timeout, out CancellationToken timeoutToken, CancellationToken otherToken = default)
	{
		var timeoutCts = new CancellationTokenSource(timeout);
		timeoutToken = timeoutCts.Token;

		// Without another token, the timeout source itself is returned and the caller disposes it.
		if (otherToken == default)
		{
			return timeoutCts;
		}

		var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(otherToken, timeoutCts.Token);

		// Dispose timeoutCts when the linked token is canceled
		linkedCts.Token.Register(() => timeoutCts.Dispose());

		return linkedCts;
	}

	/// <summary>
	/// Synchronously waits for the task to complete.
	/// </summary>
	/// <param name="task">The task to wait for.</param>
	/// <param name="timeout">The timeout period. A zero timeout period will block until the task completes</param>
	/// <exception cref="System.TimeoutException">Thrown when the task does not complete within the specified timeout period.</exception>
	public static void WaitSync(Task task, TimeSpan timeout = default)
	{
		// A zero timeout waits with no limit.
		if (timeout == TimeSpan.Zero)
		{
			task.ConfigureAwait(false).GetAwaiter().GetResult();
			return;
		}

		if (Task.WaitAny([task], timeout) == 0)
		{
			// Rethrows the task's own exception rather than an AggregateException.
			task.GetAwaiter().GetResult();
		}
		else
		{
			// The message reports whole seconds, so 1.9 seconds shows as 1.
			throw new TimeoutException(PelsaRex.LibX.Core.Resources.Strings.TaskWaitTimeout.NamedFormat(new { Seconds = (int)timeout.TotalSeconds }));
		}

	}

	/// <inheritdoc cref="WaitSync(Task, TimeSpan)"/>
	public static TResult WaitSync<TResult>(Task<TResult> task, TimeSpan timeout = default)
	{
		if (timeout == TimeSpan.Zero)
		{
			return task.ConfigureAwait(false).GetAwaiter().GetResult();
		}

		if (Task.WaitAny([task], timeout) == 0)
		{
			return task.GetAwaiter().GetResult();
		}
		else
		{
			throw new TimeoutException(PelsaRex.LibX.Core.Resources.Strings.TaskWaitTimeout.NamedFormat(new { Seconds = (int)timeout.TotalSeconds }));
		}
	}

	/// <summary>
	/// Wait a long time async method synchronously.
	/// </summary>
	/// <param name="taskFactory"></param>
	/// <param name="timeout"></param>
	public static TResult WaitSyncSafe<TResult>(Func<Task<TResult>> taskFactory, TimeSpan timeout = default)
	{
		// Task.Run starts the async work off the caller's synchronization context, so a blocking
		// wait on a context-bound thread does not deadlock on continuations.
		return WaitSync(Task.Run(taskFactory), timeout);
	}

	/// <inheritdoc cref="WaitSyncSafe{TResult}(Func{Task{TResult}}, TimeSpan)"/>
	public static void WaitSyncSafe(Func<Task> taskFactory, TimeSpan timeout = default)
	{
		WaitSync(Task.Run(taskFactory), timeout);
	}


	/// <summary>
	/// Queue the work to run on the thread pool.
	/// </summary>
	/// <remarks>
	/// <see cref="Task.Run(Action, CancellationToken)"/>
	/// </remarks>
	/// <param name="action">The work to execute asynchronously</param>
	/// <param name="cancellationToken">A cancellation token that can be used to cancel the work</param>
	/// <returns>A task that represents the work queued to execute in the ThreadPool.</returns>
	public static Task Run(Action action, CancellationToken cancellationToken = default)
	{
		return Task.Run(action, cancellationToken);
	}

	/// <inheritdoc cref="Run(Action, CancellationToken)"/>
	public static Task<TResult> Run<TResult>(Func<TResult> func, CancellationToken cancellationToken = default)
	{
		return Task.Run(func, cancellationToken);
	}
}
