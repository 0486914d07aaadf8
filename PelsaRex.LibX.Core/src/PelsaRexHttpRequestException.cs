/*
 * Carries the HTTP status code alongside the message of a failed HTTP request.
 */
using System.Net;

namespace PelsaRex.LibX.Core;

public class PelsaRexHttpRequestException : System.Net.Http.HttpRequestException
{
	public System.Net.HttpStatusCode Status { get; }

	public PelsaRexHttpRequestException(System.Net.HttpStatusCode status, string message) : base(message)
	{
		Status = status;
	}
}
