/*
 * Holds the session state enum and the event data for a state change: previous state, new state,
 * and seconds left until Red or null.
 */
namespace PelsaRex.LibX.Core;


public class _SessionMonitor
{
    public enum SessionStates
    {
        Green,
        Yellow,
        Red
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(SessionStates oldState, SessionStates newState, int? timeToRed)
        {
            OldState = oldState;
            NewState = newState;
            TimeToRed = timeToRed;
        }

        public SessionStates OldState { get; }


        public SessionStates NewState { get; }

        public int? TimeToRed { get; }
    }
}
