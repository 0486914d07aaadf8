/*
 * Creates threads that call SwitchLanguage(null) before the start delegate when a language manager
 * is registered; otherwise the delegate runs unchanged.
 */
using Microsoft.Extensions.DependencyInjection;
using PelsaRex.LibX.Core.Globalization;

namespace PelsaRex.LibX.Core.Threading;

public static class ThreadFactory
{
	public static Thread CreateThread(ThreadStart start)
	{
		var Manager = ServiceProvider.Default?.GetService<ILanguageManager>();
		return new Thread(Manager is not null ? () =>
			{
				Manager.SwitchLanguage(null);
				start();
			}
			: start);
	}
}
