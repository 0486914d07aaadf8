/*
 * Tests the business-log agent, the login logger wiring and two file-logging paths by recording or
 * reading back what each one writes. RecordingBizLogger keeps the entries it receives, and its
 * Enabler maps event ids to message templates. That mapping is then either applied to an
 * AppBizLogAgent or registered as a singleton for the login system to use. The file tests write to
 * unique temporary paths and delete them afterwards. The LogFileSystem test uses a counting
 * options factory, so each options build points at its own subdirectory and a reload shows up as a
 * new folder.
 */
using System.Globalization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PelsaRex.LibX.Core;
using PelsaRex.LibX.Core.License;
using PelsaRex.LibX.Core.Logging;
using PelsaRex.LibX.Core.Option;
using PelsaRex.LibX.Core.Services;
using FileLogging = PelsaRex.LibX.Core.Logging.FileLoggerExtensions;

namespace PelsaRex.Tests;

public class LoggingTests
{
    [Fact]
    public async Task AppBizLogAgent_LogsStartExceptionsAndLicense_SkipsBypassed()
    {
        var logger = new RecordingBizLogger();
        // The templates use {0} for the program name and {1} for the exception message, as the
        // asserted messages show; each Do call below maps to one of these three ids.
        var agent = RecordingBizLogger.Enabler(logger,
            (Events.AppStart, "{0} started"), (Events.UnhandledException, "{0} failed: {1}"),
            (Events.UnhandledException2, "{0} licence: {1}")).Enable(new AppBizLogAgent());

        // The argument is a single array of key/value pairs; its Version pair is expected to come
        // back as an extended property of the start entry.
        await agent.DoLoggingActionAsync(Events.AppStart, [new KeyValuePair<string, string>[] { new("Version", "1.2"), new("", "skipped") }]);
        agent.DoLogUnhandledException(new InvalidOperationException("boom"));
        // This call must add no entry: four calls produce only the three ids asserted below, so an
        // AccessViolationException is bypassed.
        agent.DoLogUnhandledException(new AccessViolationException("bypassed"));
        // A LicenseException goes to the second exception event, and only its message is stored;
        // unlike the general case, no _ExceptionType property is added.
        agent.DoLogUnhandledException(new LicenseException("expired"));

        // Asserting the exact sequence also proves the count is three, which rules out any entry
        // from the bypassed exception.
        Assert.Equal([Events.AppStart, Events.UnhandledException, Events.UnhandledException2], logger.Entries.Select(e => e.EventId));
        var start = logger.Entries[0];
        Assert.Equal($"{LoggingContext.AppName} started", start.Message);
        Assert.Equal("1.2", start.ExtendedProperties["Version"]);
        Assert.Equal(LoggingContext.AppName, start.ExtendedProperties["_Program"]);
        var error = logger.Entries[1];
        Assert.Equal($"{LoggingContext.AppName} failed: boom", error.Message);
        Assert.Equal(Severities.Error, error.Severity);
        Assert.Equal("InvalidOperationException", error.ExtendedProperties["_ExceptionType"]);
        var licence = logger.Entries[2];
        Assert.Equal("expired", licence.ExtendedProperties["_ExceptionMessage"]);
        Assert.False(licence.ExtendedProperties.ContainsKey("_ExceptionType"));
    }

    [Fact]
    public async Task UnknownEventId_ThrowsWithTheId()
    {
        // No templates are registered, so every id is unknown to the agent; the thrown
        // ArgumentException must name the id, here 4242.
        var agent = RecordingBizLogger.Enabler(new RecordingBizLogger()).Enable(new AppBizLogAgent());

        var e = await Assert.ThrowsAsync<ArgumentException>(() => agent.DoLoggingActionAsync(4242));
        Assert.Contains("4242", e.Message);
    }

    /// <summary>
    /// Stub login system with no current user, whose operations all complete at once; it gives
    /// AddLoginSystem a concrete type to register.
    /// </summary>
    class LoginSystem : ILoginSystem
    {
        public ILoginUser? CurrentUser => null;
        public event EventHandler<LoginUserChangedEventArgs>? UserChanged { add { } remove { } }
        public Task LoginAsync(ILoginUser user, CancellationToken cancelToken = default) => Task.CompletedTask;
        public Task LogoutAsync(CancellationToken cancelToken = default) => Task.CompletedTask;
        public Task RestoreUserAsync(ILoginUser user, CancellationToken cancelToken = default) => Task.CompletedTask;
    }

    record User(string Account) : ILoginUser;

    [Fact]
    public async Task AddLoginSystem_ResolvesLoggerAndAccessor_LoginReachesTheLogger()
    {
        var logger = new RecordingBizLogger();
        // The enum ids are cast to int for the template map; the test at 85 pins them to 10001 and
        // 10005.
        var services = new ServiceCollection()
            .AddSingleton(RecordingBizLogger.Enabler(logger,
                ((int)BizLogDefines.EventIds.UserLogin, "{0} logged in"),
                ((int)BizLogDefines.EventIds.UserLoginVerifyCodeError, "{0} typed {1}")))
            .AddLoginSystem<LoginSystem, ScopeAccessorProvider<ILoginUser>>(false)
            .BuildServiceProvider();

        var accessor = services.GetRequiredService<IScopeAccessor<ILoginUser>>();
        accessor.Current = new User("alice");
        // Setting Current on the resolved accessor and finding the same instance through the
        // provider shows that both registrations share one accessor.
        Assert.Same(accessor, services.GetRequiredService<IScopeAccessorProvider<ILoginUser>>().Current);

        var loginLogger = services.GetRequiredService<ILoginBizLogger>();
        await loginLogger.LogLoginAsync("alice");
        // The verify code "1234" fills {1}, and the account is also stored under _LoginAccount, as
        // checked at 86.
        await loginLogger.LogVerifyCodeErrorAsync("bob", "1234");

        Assert.Equal(["alice logged in", "bob typed 1234"], logger.Entries.Select(e => e.Message));
        Assert.Equal([10001, 10005], logger.Entries.Select(e => e.EventId));
        Assert.Equal("bob", logger.Entries[1].ExtendedProperties["_LoginAccount"]);
    }

    [Fact]
    public void AddFile_FromConfiguration_WritesTheLogLine()
    {
        // A GUID file name gives each run its own log file, so repeated or parallel runs cannot
        // read each other's output.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["File:Path"] = path }).Build();

        // The file is read only after this block disposes the provider and the logger providers it
        // owns.
        using (var services = new ServiceCollection().AddLogging(b => FileLogging.AddFile(b, config)).BuildServiceProvider())
        {
            services.GetRequiredService<ILogger<LoggingTests>>().LogWarning("written to file");
        }

        Assert.Contains("written to file", File.ReadAllText(path));
        File.Delete(path);

        // Configuration with only MinLevel and no File:Path must not register the NReco file
        // provider at all.
        var noPath = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["File:MinLevel"] = "Warning" }).Build();
        using var withoutFile = new ServiceCollection().AddLogging(b => FileLogging.AddFile(b, noPath)).BuildServiceProvider();
        Assert.DoesNotContain(withoutFile.GetServices<ILoggerProvider>(), p => p is NReco.Logging.File.FileLoggerProvider);
    }

    /// <summary>
    /// Each Create increments Created, so successive option builds point at v0, v1, v2 and so on;
    /// the {yyyyMMdd} part is expected to become today's date. A null dir gives an empty LogFile.
    /// </summary>
    class Factory(string? dir) : IOptionsFactory<LogFileSystem.ConfigOptions>
    {
        public int Created;
        public LogFileSystem.ConfigOptions Create(string name) =>
            new() { LogFile = dir is null ? string.Empty : Path.Combine(dir, $"v{Created++}", "log_{yyyyMMdd}.txt") };
    }

    [Fact]
    public void LogFileSystem_FromOptions_WritesDatedFile_AndFollowsOneChangeOfABurst()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var services = new ServiceCollection().AddDynamicOptions<LogFileSystem.ConfigOptions, Factory>(new Factory(dir)).BuildServiceProvider();
        using var log = new LogFileSystem(services.GetRequiredService<IOptionsMonitor<LogFileSystem.ConfigOptions>>());

        log.WriteLog("first");
        var changer = services.GetRequiredService<IDynamicOptionsChanger<LogFileSystem.ConfigOptions>>();
        // Two reloads in a row, yet "second" lands in v1 and no v2 directory exists: the writer
        // follows only one change of the burst.
        changer.Reload();
        changer.Reload();
        log.WriteLogs(["second"]);

        var name = $"log_{DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture)}.txt";
        Assert.EndsWith("first" + Environment.NewLine, File.ReadAllText(Path.Combine(dir, "v0", name)));
        Assert.EndsWith("second" + Environment.NewLine, File.ReadAllText(Path.Combine(dir, "v1", name)));
        Assert.False(Directory.Exists(Path.Combine(dir, "v2")));
        Directory.Delete(dir, true);

        // With a null dir every build yields an empty LogFile, so LogFileSystem must fall back to
        // a non-empty default and keep the same file after a reload.
        var unset = new ServiceCollection().AddDynamicOptions<LogFileSystem.ConfigOptions, Factory>(new Factory(null)).BuildServiceProvider();
        using var defaultLog = new LogFileSystem(unset.GetRequiredService<IOptionsMonitor<LogFileSystem.ConfigOptions>>());
        var defaultFile = defaultLog.LogFile;
        unset.GetRequiredService<IDynamicOptionsChanger<LogFileSystem.ConfigOptions>>().Reload();
        Assert.False(string.IsNullOrEmpty(defaultFile));
        Assert.Equal(defaultFile, defaultLog.LogFile);
    }
}
