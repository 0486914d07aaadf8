using Microsoft.Extensions.Options;

namespace PelsaRex.LibX.Core;

public static class OptionsMonitorExtensions
{
    /// <summary>
    /// A change calls the listener at most once in this interval; the notices that follow are dropped.
    /// </summary>
    private static readonly TimeSpan DebounceInterval = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Registers the listener with OnChange, so a burst of change notices, such as several file
    /// events for one save, calls it once.
    /// </summary>
    public static IDisposable? OnChangeDebounced<T>(this IOptionsMonitor<T> monitor, Action<T> listener)
    {
        var debouncer = new Debouncer(DebounceInterval);
        return monitor.OnChange(options => debouncer.Invoke(() => listener(options)));
    }
}
