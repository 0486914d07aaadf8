/*
 * Starts work as a long-running task that first applies the caller's culture and UI culture to its
 * own thread, so culture-dependent code behaves as on the starting thread.
 */
using static PelsaRex.LibX.Core.Threading.TaskHelp;

namespace PelsaRex.LibX.Core.Threading;

public static class TaskFactory
{

	public static Task<TResult> StartNew<TResult>(Func<TResult> func, CancellationToken cancellation = default)
	{
		// Capture() is evaluated on the calling thread when StartNew runs, and the result is
		// passed in as the task state.
		return Task.Factory.StartNew(state =>
		{
			if (state is TaskHelp.ChainInfos infos)
			{
				TaskHelp.Restore(infos);
			}

			return func();
		},
			Capture(),
			cancellation,
			TaskCreationOptions.LongRunning,
			TaskScheduler.Current
			);
	}

	public static Task StartNew(Action action, CancellationToken cancellation = default)
	{
		return Task.Factory.StartNew(state =>
		{
			if (state is TaskHelp.ChainInfos infos)
			{
				TaskHelp.Restore(infos);
			}

			action();
		},
			Capture(),
			cancellation,
			TaskCreationOptions.LongRunning,
			TaskScheduler.Current
			);
	}
}
