/*
 * Lets callers trigger an options reload: handed-out tokens wrap the current cancellation source,
 * and Reload cancels that source after swapping in a fresh one.
 */
using System.Threading;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace PelsaRex.LibX.Core.Option;

internal class DynamicOptionsChangeTokenSource<T> : IDynamicOptionsChanger<T>, IOptionsChangeTokenSource<T>
{
	private CancellationTokenSource _cts = new();

	string IOptionsChangeTokenSource<T>.Name => Options.DefaultName;

	IChangeToken IOptionsChangeTokenSource<T>.GetChangeToken()
	{
		return new CancellationChangeToken(_cts.Token);
	}

	void IDynamicOptionsChanger<T>.Reload()
	{
		// Swapping before cancelling means anyone fetching a token while the old one fires gets
		// the new source's token.
		var old = Interlocked.Exchange(ref _cts, new CancellationTokenSource());
		old.Cancel();
		old.Dispose();
	}
}
