/*
 * Exception for a missing resource, whose message is built by a static helper before the base
 * constructor runs, keeping the resource name and optional assembly as properties.
 */
using System.Text;

namespace PelsaRex.LibX.Core;


public class ResourceNotFoundException : Exception
{
    /// <summary>
    /// Pieces are joined and the first letter is upper-cased; for example purpose "icon", resource
    /// "a.png" and assembly "Lib" give "Icon embedded resource a.png in Lib not exist."
    /// </summary>
    private static string GetMessage(string resource, string? assembly, string? purpose)
    {
        var sb = new StringBuilder();

        if (!string.IsNullOrEmpty(purpose))
        {
            sb.Append($"{purpose} ");
        }

        sb.Append($"embedded resource {resource}");

        if (!string.IsNullOrEmpty(assembly))
        {
            sb.Append($" in {assembly}");
        }

        sb.Append(" not exist.");
        sb[0] = char.ToUpper(sb[0]);
        return sb.ToString();
    }

    private static string GetMessage(Uri resource, string? purpose)
    {
        var sb = new StringBuilder();

        if (!string.IsNullOrEmpty(purpose))
        {
            sb.Append($"{purpose} ");
        }

        sb.Append($" resource {resource}");


        sb.Append(" not exist.");
        sb[0] = char.ToUpper(sb[0]);
        return sb.ToString();
    }

    public ResourceNotFoundException(string resource, string? assembly = null, string? purpose = null) : base(GetMessage(resource, assembly, purpose))
    {
        Resource = resource;
        Assembly = assembly;
    }

    public ResourceNotFoundException(Uri resource, string? purpose = null, Exception? innerException = null)
        : base(GetMessage(resource, purpose), innerException)
    {
        // Assembly stays null on this path; Resource holds the URI's string form.
        Resource = resource.ToString();
    }


    public string? Assembly { get; }

    public string? Resource { get; }
}
