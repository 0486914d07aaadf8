/*
 * Replaces named {placeholders} with readable property values of an object, then optionally
 * applies positional string.Format arguments.
 */
using System.Globalization;
using System.Text.RegularExpressions;


namespace PelsaRex.LibX.Core;

public static class StringExtensions
{
    private static readonly Regex _placeholderRegex = new("\\{(\\w+)\\}", RegexOptions.Compiled);

    public static string NamedFormat(this string resource, object? values)
    {
        if (string.IsNullOrEmpty(resource) || values == null)
            return resource ?? string.Empty;

        // Names match case-insensitively, null values become empty, and unknown placeholders,
        // including numeric ones like {0}, are left for the positional pass.
        var dict = values.GetType().GetProperties().Where(p => p.CanRead).ToDictionary(p => p.Name, p => p.GetValue(values)?.ToString() ?? string.Empty, StringComparer.OrdinalIgnoreCase);

        return _placeholderRegex.Replace(resource, match =>
        {
            var key = match.Groups[1].Value;
            return dict.TryGetValue(key, out var replacement) ? replacement : match.Value;
        });
    }

    public static string NamedFormat(this string resource, object? values, params object?[]? args)
    {
        var baseString = NamedFormat(resource, values);

        if (args == null || args.Length == 0)
        {
            return baseString;
        }

         // For example "{Id}-{0}" with new { Id = 7 } and argument 3 becomes "7-{0}" and then
         // "7-3".
         return string.Format(CultureInfo.CurrentCulture,  baseString, args);
    }
}
