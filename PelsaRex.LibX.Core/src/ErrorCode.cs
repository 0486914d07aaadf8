/*
 * Maps error enums or ints to string codes and back; the generic provider adds typed overloads
 * that hide the base members with new.
 */
namespace PelsaRex.LibX.Core;

public interface IErrorCodeException
{
    string ErrorCode { get; }
}

public interface IErrorCodeProvider
{
    string GetErrorCode(Enum error);

    string GetErrorCode(int error);

    int GetErrorValue(string error);
}

public interface IErrorCodeProvider<T> : IErrorCodeProvider
    where T: struct, Enum
{
    new string GetErrorCode(T error);

    new T GetErrorCode(string error);
}
