/*
 * Access-control contracts: users, objects and actions are each identified by an untyped PK, and
 * IProgramPrivilegeSystem asynchronously rates a login user against an object and an optional
 * action as a PrivilegeResult.
 */
using System.Runtime.CompilerServices;

namespace PelsaRex.LibX.Core;

public interface IAccessControlUser
{
    object PK { get; }
}

public interface IAccessControlObject
{
    object PK { get; }
}

public interface IAccessControlObjectDecider
{
    IAccessControlObject PrivilegeObject { get; }
}

public interface IAccessControlAction
{
    object PK { get; }
}

public interface IProgramPrivilegeSystem
{
    Task<PrivilegeResult> EvaluateAsync(ILoginUser user, IAccessControlObject acObject, IAccessControlAction? action = default, CancellationToken cancelToken = default);
}
