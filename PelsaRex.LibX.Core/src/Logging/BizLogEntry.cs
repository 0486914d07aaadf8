/*
 * Holds one log record and builds it from a per-event template. Message starts as the template's
 * format token, which the agent later replaces with the formatted text.
 */
using System.Collections.Generic;
using System.Text;

namespace PelsaRex.LibX.Core.Logging;

public class BizLogEntry
{
    public int Priority { get; set; }

    public int EventId { get; set; }

    public string Category { get; set; } = "General";

    public string Message { get; set; } = "";
    public string Title { get; set; } = "";
    public Severities? Severity { get; set; } = Severities.Information;
    public System.DateTime TimeStamp { get; set; } = System.DateTime.UtcNow;
    public string MachineName { get; set; } = string.Empty;
    public Dictionary<string, object?> ExtendedProperties { get; set; } = [];

    public string GetExtendedPropertiesText(string? template = null)
    {
        // Example: key "_Program" with value "App1" yields "_Program - App1" followed by a
        // newline; a null value renders as empty.
        template ??= "{key} - {value}{newline}";
        var builder = new StringBuilder();
        foreach (var pair in ExtendedProperties)
        {
            string line = template
                .Replace("{key}", pair.Key)
                .Replace("{value}", pair.Value?.ToString() ?? string.Empty)
                .Replace("{newline}", System.Environment.NewLine);
            builder.Append(line);
        }
        return builder.ToString();
    }
    public static BizLogEntry NewEntry(BizLogEntryCreateInfo info)
    {
        BizLogEntry entry = new();
        // An empty template category keeps "General", and a missing severity or priority keeps
        // Information or 0; Message and Title are always copied.
        if (!string.IsNullOrEmpty(info.Category))
        {
            entry.Category = info.Category;
        }

        if (info.Severity.HasValue)
        {
            // The template stores severity as an int, which is cast here to the Severities enum.
            entry.Severity = (Severities)info.Severity.Value;
        }

        if (info.Priority.HasValue)
        {
            entry.Priority = info.Priority.Value;
        }

        entry.Message = info.Message;
        entry.Title = info.Title;
        return entry;
    }
}
