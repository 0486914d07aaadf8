/*
 * Reads a stream's JSON into a T, with optional serializer options.
 */
using System.Text.Json;

namespace PelsaRex.LibX.Core;

public static class JsonHelp
{
    public static T? Deserialize<T>(Stream stream, JsonSerializerOptions? options = null)
    {
        return JsonSerializer.Deserialize<T>(stream, options);
    }
}
