namespace PelsaRex.LibX.Core;

/// <summary>
/// Holds the current value for its DI scope, or for the application when registered as a singleton.
/// </summary>
public class ScopeAccessor<T> : IScopeAccessor<T>
{
    public T Current { get; set; } = default!;
}
