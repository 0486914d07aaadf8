using System.Net;

namespace PelsaRex.LibX.Core;

/// <summary>
/// Http uri helper
/// </summary>
public static class UriHelp
{
	/// <summary>
	/// A null parameter list returns the URI unchanged. Entries with an empty key are skipped, and
	/// an entry with an empty value is written as the bare escaped key. The URI is not checked for
	/// an existing '?'.
	/// </summary>
	public static string GetUri(string uri, IEnumerable<KeyValuePair<string, string>>? queryParameters = null)
	{
		if (queryParameters is null) return uri;
		var builder = new System.Text.StringBuilder();

		foreach (var parameter in queryParameters)
		{
			if (!string.IsNullOrEmpty(parameter.Key))
			{
				if (builder.Length > 0)
				{
					builder.Append('&');
				}

				if (string.IsNullOrEmpty(parameter.Value))
				{
					builder.Append($"{Uri.EscapeDataString(parameter.Key)}");
				}
				else
				{
					builder.Append($"{Uri.EscapeDataString(parameter.Key)}={Uri.EscapeDataString(parameter.Value)}");
				}
			}
		}

		// When every key is empty, no '?' is appended.
		return builder.Length > 0 ? uri + "?" + builder.ToString() : uri;
	}

	/// <summary>
	/// Convert a host:port string to a valid IPEndPoint.
	/// </summary>
	/// <param name="uri">
	/// The URI to convert to an endpoint.
	/// </param>
	public static IPEndPoint ToIPEndPoint(this Uri uri)
	{
		ArgumentNullException.ThrowIfNull(uri);

		if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
		{
			throw new ArgumentException("Only HTTP/HTTPS URIs are supported", nameof(uri));
		}

		// This should work in most cases by simply passing
		// the hostname into IPAddress.TryParse(). For non-ip
		// cased hostnames, it should be safe to just take the
		// first IP address returned by DNS.

		IPAddress address;

		// The wildcard and localhost forms map straight to fixed addresses with no DNS lookup;
		// "localhost" always maps to the IPv4 loopback.
		switch(uri.Host.ToLowerInvariant())
		{
			case "0.0.0.0":
				address = IPAddress.Any;
				break;
			case "[::]":
			case "[::0]":
				address = IPAddress.IPv6Any;
				break;
			case "localhost":
				address = IPAddress.Loopback;
				break;
			default:
				if (!IPAddress.TryParse(uri.Host, out address))
				{
					// Fall back to resolving DNS
					var addresses = Dns.GetHostAddresses(uri.Host);
					if (addresses.Length == 0)
					{
						throw new ArgumentException("Cannot resolve host " + uri.Host);
					}
					// Only the first resolved address is used, whatever its address family.
					address = addresses[0];
				}
				break;
		}

		return new IPEndPoint(address, uri.Port);
	}
}
