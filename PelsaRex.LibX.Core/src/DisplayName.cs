/*
 * A registry of named display-name providers built from creator functions; each provider resolves
 * a PK to a name asynchronously.
 */
namespace PelsaRex.LibX.Core;
public interface IDisplayNameSystem
{
    IDisplayNameProvider GetProvider(string name);
    bool Register(string name, Func<string, IDisplayNameProvider> creator);
}

public interface IDisplayNameProvider
{
    Task<string> GetNameAsync(object PK, CancellationToken cancelToken = default);

    Task<string> RefreshAsync(object PK, CancellationToken cancelToken = default);
}
