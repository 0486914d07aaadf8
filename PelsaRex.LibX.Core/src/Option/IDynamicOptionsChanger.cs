/*
 * An options change-token source for T that also offers a Reload trigger.
 */
using Microsoft.Extensions.Options;

namespace PelsaRex.LibX.Core.Option;

public interface IDynamicOptionsChanger<T> : IOptionsChangeTokenSource<T>
{
    void Reload();
}
