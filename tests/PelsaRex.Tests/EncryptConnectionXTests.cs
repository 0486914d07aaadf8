/*
 * Runs the built EncryptConnectionX through dotnet against a temporary app.config. The same
 * command with no flag toggles the connectionStrings section: the first run encrypts it and the
 * second restores the plain values. The second test checks the usage text, exit codes 1 and 2, and
 * that a malformed file fails and stays unchanged.
 */
using System.Diagnostics;
using System.Xml.Linq;

namespace PelsaRex.Tests;

/// <summary>
/// Runs the built program as a user does.
/// </summary>
public class EncryptConnectionXTests
{
    /// <summary>
    /// Swaps the test project folder in the output path for the tool's folder. This works only if
    /// the tool is built with the same configuration and folder layout.
    /// </summary>
    static readonly string ProgramDll = Path.Combine(AppContext.BaseDirectory.Replace(
        Path.Combine("tests", "PelsaRex.Tests"), "PelsaRex.Tool.EncryptConnectionX"), "EncryptConnectionX.dll");

    const string Config = """
        <?xml version="1.0" encoding="utf-8"?>
        <configuration>
          <connectionStrings>
            <add name="Main" connectionString="Server=db;Password=s3cret" />
            <add name="Audit" connectionString="Server=db2;Password=t0p" />
          </connectionStrings>
        </configuration>
        """;

    static (int ExitCode, string Output) Run(params string[] args)
    {
        // Only standard output is redirected. It is read to the end before WaitForExit so a full
        // pipe can't block the child.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        start.ArgumentList.Add(ProgramDll);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    static string TempConfig(string text)
    {
        // Each config gets its own temporary folder, so tests don't share a file.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "app.config");
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void FlipsConnectionStrings_EncryptThenDecrypt()
    {
        var path = TempConfig(Config);

        // The first run finds plain strings, so it encrypts them.
        var (code, output) = Run(path);
        Assert.Equal(0, code);
        Assert.Contains("Encrypt successful", output);
        var encrypted = File.ReadAllText(path);
        // The provider name is written into the section, and neither password is left readable.
        Assert.Contains("configProtectionProvider=\"DataProtectionConfigurationProvider\"", encrypted);
        Assert.DoesNotContain("s3cret", encrypted);
        Assert.DoesNotContain("t0p", encrypted);

        (code, output) = Run(path);
        Assert.Equal(0, code);
        Assert.Contains("Decrypt successful", output);
        // Reads the restored attributes back to check that both values survived exactly.
        var settings = XDocument.Load(path).Descendants("add").ToDictionary(e => (string)e.Attribute("name")!, e => (string?)e.Attribute("connectionString"));
        Assert.Equal("Server=db;Password=s3cret", settings["Main"]);
        Assert.Equal("Server=db2;Password=t0p", settings["Audit"]);
    }

    [Fact]
    public void ErrorPaths_Usage_ExitCodes_AndInvalidFileLeftUnchanged()
    {
        // No argument prints the usage, an empty path exits with 1, and a missing file exits with
        // 2.
        Assert.Contains("Usage: EncryptConnectionX", Run().Output);
        Assert.Equal(1, Run("").ExitCode);
        Assert.Equal(2, Run("/no/such/app.config").ExitCode);

        var path = TempConfig("<configuration><connectionStrings>");
        var (code, output) = Run(path);
        Assert.NotEqual(0, code);
        Assert.Contains("fail:", output);
        // Malformed XML gives a nonzero exit and "fail:" output, and leaves the file byte for byte
        // as it was.
        Assert.Equal("<configuration><connectionStrings>", File.ReadAllText(path));
    }
}
