namespace PelsaRex.LibX.Core;

/// <summary>
/// Raised by ILoginSystem.UserChanged when the current user changes.
/// </summary>
public class LoginUserChangedEventArgs : EventArgs
{
}
