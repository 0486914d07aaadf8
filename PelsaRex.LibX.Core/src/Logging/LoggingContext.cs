namespace PelsaRex.LibX.Core.Logging;

/// <summary>
/// What a business log entry records about where it was written.
/// </summary>
public class LoggingContext
{
    /// <summary>
    /// Null until a caller sets it; entries then get no machine name or login account.
    /// </summary>
    public static LoggingContext? Default { get; set; }

    /// <summary>
    /// The entry assembly's title, else its name.
    /// </summary>
    public static string? AppName =>
        AssemblyHelp.EntryAssembly.Value?.GetTitle() ?? AssemblyHelp.EntryAssembly.Value?.GetName().Name;

    /// <summary>
    /// The function being run, null by default.
    /// </summary>
    public static Function? LogFunc { get; set; }

    public string? MachineName { get; set; }

    public string? LoginAccount { get; set; }

    public string? ProgramName { get; set; }

    public class Function
    {
        public string? Name { get; set; }

        public string? Id { get; set; }
    }
}
