/*
 * Contracts for a session monitor that starts, stops and resets, takes a write-only timeout, and
 * reports its state and TimeToRed.
 */
namespace PelsaRex.LibX.Core;

public interface ISessionMonitingReseter
{
    void Reset(bool force = false);
}

public interface ISessionMonitorService : ISessionMonitingReseter
{
    int SessionTimeout { set; }

    bool IsStarted { get; }

    void Start();

    void Stop();

    event EventHandler<_SessionMonitor.StateChangedEventArgs> StateChanged;

    _SessionMonitor.SessionStates State { get; }

    int? TimeToRed { get; }
}
