/*
 * Exposes the one injected scope accessor as the current accessor on every call.
 */
namespace PelsaRex.LibX.Core.Services;

public class ScopeAccessorProvider<T>(IScopeAccessor<T> accessor) : IScopeAccessorProvider<T> where T : class
{
	private readonly IScopeAccessor<T> _accessor = accessor;

	public IScopeAccessor<T> Current => _accessor;
}
