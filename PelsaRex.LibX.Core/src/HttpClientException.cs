/*
 * Abstract base exception whose parameterless and message-only constructors chain down to the
 * message-and-inner-exception constructor.
 */
using System;

namespace PelsaRex.LibX.Core;

public abstract class HttpClientException : Exception
{
    public HttpClientException(): this(string.Empty)
    {
    }

    /// <summary>
    /// Passes null as the inner exception, so the base exception records no inner exception.
    /// </summary>
    public HttpClientException(string message): this(message, null!)
    {
    }

    public HttpClientException(string message, Exception innerException): base(message, innerException)
    {
    }
}
