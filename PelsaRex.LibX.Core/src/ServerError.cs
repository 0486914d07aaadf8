/*
 * Serializable server error with a code, a message and an optional detail list whose severities
 * decide the overall severity.
 */
using System.Text.Json.Serialization;

namespace PelsaRex.LibX.Core;

public class ServerError
{
    public enum Severities
    {
        Information,
        Error,
    }

    public class ErrorDetail
    {
        /// <summary>
        /// Severity is written to and read from JSON as its name, such as "Error", not as a number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Severities Severity { get;set; }
        
        public string? Message { get;set; }
    }

    public string? Message { get;set; }

    public string? Code { get; set; }

    public IList<ErrorDetail>? Details { get; set; }

    public void AddDetail(ErrorDetail detail)
    {
        Details??= new List<ErrorDetail>();
        Details.Add(detail);
    }

    public void AddDetails(IList<ErrorDetail> details)
    {
        Details ??= new List<ErrorDetail>();
        Details.AddRange(details);
    }

    public Severities DecideSeverity()
    {
        // No details counts as an error; otherwise a single Error-level detail makes the whole
        // result Error.
        if (Details.IsEmpty())
        {
            return Severities.Error;
        }

        return Details.Where(Error=>Error.Severity==Severities.Error).Any() ? Severities.Error : Severities.Information;
    }

    public ServerError Clone()
    {
        var error = new ServerError { Code = Code, Message = this.Message };

        // Empty details are not copied, so the clone's Details stays null.
        if (!Details.IsEmpty())
        {
            error.Details =
                Details.ShadowClone();
        }

        return error;
    }
}

public class ModelStateError
{
    public Dictionary<string, IList<string>>? Details { get; set; }
}
