/*
 * Tracks how long a session has been idle and reports it as Green, Yellow or Red. Start records
 * the current time and starts a one-second timer whose ticks recompute State; Reset moves the last
 * access time forward; Stop clears it and drops back to Green. Each change of State raises
 * StateChanged, and Start and Stop also raise it with equal old and new states so listeners
 * receive the current value.
 */
namespace PelsaRex.LibX.Core;

public class SessionMonitorService : _SessionMonitor, ISessionMonitorService, ISessionMonitingReseter
{
    /// <summary>
    /// SessionTimeout is in minutes and YellowThreshold in seconds; the defaults give Yellow during
    /// the last five minutes of twenty.
    /// </summary>
    public int SessionTimeout { get; set; } = 20; //20 minute

    public int YellowThreshold { get; set; } = 300; //300 second

    private SessionStates _State = SessionStates.Green;

    private System.Timers.Timer? Timer;

    public SessionStates State
    {
        get => _State;
        internal set
        {
            // StateChanged fires only on a real change, and it runs inside whatever lock the
            // caller holds.
            if (_State != value)
            {
                SessionStates oldState = _State;
                _State = value;
                OnStateChange(new StateChangedEventArgs(oldState, _State, GetTimeToRed(_LastAccessTime)));
            }
        }
    }

    private SessionStates GetState(DateTime? time)
    {
        if (!IsStarted)
        {
            return SessionStates.Green;
        }

        if (!time.HasValue)
        {
            return SessionStates.Green;
        }

        // With the defaults and a last access 16 minutes ago, 960 seconds have passed, 240 remain,
        // and 240 <= 300 gives Yellow; at 20 minutes it is Red.
        var timeSpan = DateTime.Now - time.Value;
        if (timeSpan.TotalMinutes >= SessionTimeout)
        {
            return SessionStates.Red;
        }

        double? diff = GetTimeToRed(time);

        if (!diff.HasValue)
        {
            return SessionStates.Green;
        }

        if (diff.Value <= YellowThreshold)
        {
            return SessionStates.Yellow;
        }


        return SessionStates.Green;
    }

    public int? TimeToRed => GetTimeToRed(_LastAccessTime);

    private int? GetTimeToRed(DateTime? time)
    {
        if (!time.HasValue)
        {
            return null;
        }

        var timeSpan = DateTime.Now - time.Value;
        // Seconds left until the timeout, clamped at 0 and rounded down, so 1199.6 becomes 1199.
        double diff = SessionTimeout * 60.0 - timeSpan.TotalSeconds;
        if (diff < 0)
        {
            diff = 0;
        }

        return (int)Math.Floor(diff);
    }

    private DateTime? _LastAccessTime;
    private DateTime? LastAccessTime
    {
        set
        {
            // Assigning the same time again skips recomputing State.
            if (_LastAccessTime == value)
            {
                return;
            }

            _LastAccessTime = value;
            State = GetState(value);
        }
    }

    public void Reset(bool force=false)
    {

        if (!IsStarted)
        {
            if (force)
            {
                throw new InvalidOperationException("ServerSessionMonitor not in Start state");
            }
            else
            {
                return;
            }
        }

        // Reset will not revive an expired session; only Stop followed by Start clears Red.
        if (this.State == SessionStates.Red)
        {
            if (force)
            {
                throw new InvalidOperationException("ServerSessionMonitor State in Red state");
            }
            else
            {
                return;
            }
        }

        lock (this)
        {
            LastAccessTime = DateTime.Now;
        }
    }

    public bool IsStarted => Timer != null;

    public void Start()
    {

        lock (this)
        {
            if (Timer!=null)
            {
                throw new InvalidOperationException("ServerSessionMonitor not in stop state");
            }


            // The backing field is set directly, bypassing the setter, so State is computed
            // explicitly below once Timer exists and IsStarted is true.
            _LastAccessTime = DateTime.Now;

            Timer = new System.Timers.Timer(1000);
            Timer.Elapsed += Timer_Elapsed;
            Timer.Start();

            State = GetState(_LastAccessTime);
        }

        OnStateChange(new StateChangedEventArgs(State, State, GetTimeToRed(_LastAccessTime)));
    }

    private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        lock (this)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so StateChanged handlers
            // may run off the caller's thread.
            State = GetState(_LastAccessTime);
        }
    }

    public void Stop()
    {
        lock (this)
        {
            if (Timer == null)
            {
                throw new InvalidOperationException("ServerSessionMonitor not in start state");
            }

            Timer.Elapsed -= Timer_Elapsed;
            Timer.Dispose();
            Timer=null;

            _LastAccessTime = null;
            State = GetState(_LastAccessTime);
        }

        OnStateChange(new StateChangedEventArgs(State, State, GetTimeToRed(_LastAccessTime)));
    }

    public event EventHandler<StateChangedEventArgs>? StateChanged;

    protected virtual void OnStateChange(StateChangedEventArgs e)
    {
        StateChanged?.Invoke(this, e);
    }
}
