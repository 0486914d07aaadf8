/*
 * Holds a lazily built value; Reset swaps in a fresh Lazy so the next Value read reruns the
 * factory.
 */
namespace PelsaRex.LibX.Core;

public class ResetLazy<T>: IResettable
{
    private readonly Func<T> _factory;

    private Lazy<T> _lazy;

    public ResetLazy(Func<T> factory)
    {
        _factory = factory;
        _lazy = new Lazy<T>(_factory);
    }

    public T Value => _lazy.Value;


    public void Reset()
    {
        _lazy = new Lazy<T>(_factory);
    }
}
