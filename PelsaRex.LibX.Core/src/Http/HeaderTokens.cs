/*
 * Header names that carry exception, logging, security and error details over HTTP, plus
 * ErrorTypes, numbered from zero: ServerError 0, ModelState 1, Exception 2.
 */
namespace PelsaRex.LibX.Core.Http;

public static class HeaderTokens
{
    public const string ExceptionType = "tqk.exception.type";
    public const string LoggingContext = "tqk.logcontext";
    public const string Security = "tqk.security";
    public const string ServerError = "tqk.server-error";
    public const string ErrorType = "tqk-errortype";

    public enum ErrorTypes : int
    {
        ServerError,
        ModelState,
        Exception
    }
}
