/*
 * Covers the small helpers, each by traced examples. These are dynamic options reloaded from a
 * factory, embedded JSON resources, exception chain and aggregate helpers, a worker that collects
 * failures until Complete, offset error codes, URI query and endpoint builders, named formatting
 * and delimited appends, array, account and enum helpers, ServerError severity and messages, and
 * typed access over a string dictionary.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using PelsaRex.LibX.Core;
using PelsaRex.LibX.Core.Option;
using PelsaRex.LibX.Core.Resources;

namespace PelsaRex.Tests;

public class HelperTests
{
    public class Settings
    {
        public string? Name { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// Create copies Version into Count, so a reload shows whether the factory was asked again.
    /// </summary>
    class SettingsFactory : IOptionsFactory<Settings>
    {
        public int Version;
        public Settings Create(string name) => new() { Count = Version };
    }

    [Fact]
    public void DynamicOptions_ReloadGivesTheFactorysNewValue_AndCallsTheListener()
    {
        var factory = new SettingsFactory();
        // The given factory instance is registered, so changing its Version changes what the next
        // reload creates.
        var services = new ServiceCollection().AddDynamicOptions<Settings, SettingsFactory>(factory).BuildServiceProvider();
        var monitor = services.GetRequiredService<IOptionsMonitor<Settings>>();
        Settings? changed = null;
        monitor.OnChange(s => changed = s);
        // Version starts at 0, so the first value has Count 0.
        Assert.Equal(0, monitor.CurrentValue.Count);

        factory.Version = 7;
        // Reload builds a new value from the factory and notifies OnChange listeners, so both
        // CurrentValue and the listener see Count 7.
        services.GetRequiredService<IDynamicOptionsChanger<Settings>>().Reload();

        Assert.Equal(7, monitor.CurrentValue.Count);
        Assert.Equal(7, changed?.Count);
    }

    [Fact]
    public void GetFromResource_ReadsEmbeddedJson_DefaultWhenMissing()
    {
        // The resource name is the assembly's namespace plus the file name. A missing resource
        // gives null instead of throwing.
        var settings = FileHelp.GetFromResource<Settings>("PelsaRex.Tests.sample.json");
        Assert.Equal("embedded", settings!.Name);
        Assert.Equal(3, settings.Count);
        Assert.Null(FileHelp.GetFromResource<Settings>("PelsaRex.Tests.missing.json"));
    }

    [Fact]
    public void ExceptionHelp_CancelDetectionChainsAndHttpMessages()
    {
        var cancel = new OperationCanceledException();
        // IsTaskCancel finds an OperationCanceledException through nested inner exceptions and
        // among an aggregate's inner exceptions. A chain without one gives false.
        Assert.True(new Exception("outer", new Exception("mid", cancel)).IsTaskCancel());
        Assert.True(new AggregateException(new Exception(), cancel).IsTaskCancel());
        Assert.False(new Exception("plain", new ArgumentException()).IsTaskCancel());

        var chain = new InvalidOperationException("outer", new ArgumentException("inner"));
        // Messages and short type names are listed from outer to inner.
        Assert.Equal(["outer", "inner"], ExceptionHelp.GetMessages(chain));
        Assert.Equal(["InvalidOperationException", "ArgumentException"], ExceptionHelp.GetTypes(chain));
        // Each trace entry starts with a newline followed by "System.".
        Assert.All(ExceptionHelp.GetTraces(chain), t => Assert.StartsWith(Environment.NewLine + "System.", t));
        var aggregate = new AggregateException("all", new FormatException("f"), new ArgumentException("a"));
        // The aggregate's own message already holds its inners in parentheses. Then comes the
        // first inner's message, and each later inner follows a "-TypeName" marker entry.
        Assert.Equal(["all (f) (a)", "f", "-ArgumentException", "a"], ExceptionHelp.GetMessages(aggregate));
        // GetExceptions lists the aggregate first, then its inner exceptions in order.
        Assert.Equal([aggregate, .. aggregate.InnerExceptions], ExceptionHelp.GetExceptions(aggregate));

        // Null or an empty list throws nothing.
        ExceptionHelp.ProcessExceptions(null);
        ExceptionHelp.ProcessExceptions([]);
        // A single exception is rethrown as the same instance, while two are wrapped in one
        // AggregateException.
        Assert.Same(chain, Assert.Throws<InvalidOperationException>(() => ExceptionHelp.ProcessExceptions([chain])));
        Assert.Equal(2, Assert.Throws<AggregateException>(() => ExceptionHelp.ProcessExceptions([chain, cancel])).InnerExceptions.Count);

        var http = new HttpRequestException("refused");
        // With the second argument, a cancellation maps to Strings.ConnectionTimeout; without it,
        // the exception's own message is used. In an aggregate, only the HttpRequestException's
        // message is returned.
        Assert.Equal([Strings.ConnectionTimeout], ExceptionHelp.GetHttpExceptionMsgs(cancel, new()));
        Assert.Equal([cancel.Message], ExceptionHelp.GetHttpExceptionMsgs(cancel));
        Assert.Equal(["refused"], ExceptionHelp.GetHttpExceptionMsgs(new AggregateException(new FormatException(), http)));
    }

    [Fact]
    public async Task ExcpAggrWorker_CollectsFailures_CompleteRethrowsThem()
    {
        var worker = new ExcpAggrWorker();
        // Success gives null, or the result in Item1, and Complete with nothing collected doesn't
        // throw.
        Assert.Null(worker.DoAction(() => { }));
        Assert.Equal(2, worker.DoAction(() => 2).Item1);
        worker.Complete();

        // A failing action returns its exception instead of throwing and keeps it for Complete.
        var first = worker.DoAction(() => throw new FormatException());
        Assert.IsType<FormatException>(first);
        Assert.IsType<ArgumentException>(worker.DoAction<int>(() => throw new ArgumentException()).Item2);
        Assert.IsType<TimeoutException>(await worker.DoActionAsync(() => throw new TimeoutException()));
        Assert.IsType<IOException>((await worker.DoActionAsync<int>(() => Task.FromException<int>(new IOException()))).Item2);
        // The aggregate is flattened, so its two inners appear separately in the final list.
        worker.AddExceptions([new AggregateException(new KeyNotFoundException(), new OverflowException())]);

        // GetLogException gives the first failure collected.
        Assert.Same(first, worker.GetLogException());
        // Complete throws all six failures in the order collected.
        var all = Assert.Throws<AggregateException>(worker.Complete);
        Assert.Equal([typeof(FormatException), typeof(ArgumentException), typeof(TimeoutException), typeof(IOException),
            typeof(KeyNotFoundException), typeof(OverflowException)], all.InnerExceptions.Select(e => e.GetType()));
    }

    enum Codes { First = 1, Second = 2 }

    [Fact]
    public void ErrorCodeProviders_ApplyTheOffsetBothWays_AndFallBackWithoutProvider()
    {
        // The code is the offset plus the value, as text: 5 gives "1005" and Second gives "1002".
        // Reading a code subtracts the offset again, so "1005" gives 5, and an empty code gives 0.
        var provider = new ErrorCodeProvider<Codes>(1000);
        Assert.Equal("1005", provider.GetErrorCode(5));
        Assert.Equal("1002", provider.GetErrorCode(Codes.Second));
        Assert.Equal("1001", ((IErrorCodeProvider)provider).GetErrorCode((Enum)Codes.First));
        Assert.Equal(5, provider.GetErrorValue("1005"));
        Assert.Equal(0, provider.GetErrorValue(""));
        Assert.Equal(Codes.Second, provider.GetErrorCode("1002"));

        // With no provider there is no offset, so the code is the bare enum value.
        Assert.Equal("2", ErrorCodeProvider.GetErrorCode(null, Codes.Second));
        Assert.Equal(7, ErrorCodeProvider.GetErrorValue(null, "7"));
        Assert.Equal("1", ErrorCodeProvider<Codes>.GetErrorCode(null, Codes.First));
        Assert.Equal(Codes.Second, ErrorCodeProvider<Codes>.GetErrorCode(null, "2"));
        Assert.Equal(Codes.First, ErrorCodeProvider<Codes>.GetErrorCode(provider, "1001"));
    }

    public class Query
    {
        /// <summary>
        /// Page starts at 3, so AddParameter(() =&gt; query.Page) yields the pair Page=3, named
        /// after the member.
        /// </summary>
        public int? Page { get; set; } = 3;
        public static int Static => 1;
    }

    [Fact]
    public void Uris_BuildQueriesAndEndpoints()
    {
        // Names and values are percent-encoded: "a b" becomes a%20b and "c&d" becomes c%26d. An
        // empty name is dropped, an empty value leaves a bare "flag", and with no parameter left
        // no "?" is added.
        Assert.Equal("http://h/p?a%20b=c%26d&flag", UriHelp.GetUri("http://h/p", [new("a b", "c&d"), new("", "skip"), new("flag", "")]));
        Assert.Equal("http://h/p", UriHelp.GetUri("http://h/p", [new("", "x")]));
        Assert.Equal("http://h/p", UriHelp.GetUri("http://h/p"));

        // An IP literal is used as is, LocalHost maps to loopback ignoring case, and a missing
        // port comes from the scheme: 443 for https, 80 for http. [::] maps to IPv6Any, and ftp
        // throws ArgumentException.
        Assert.Equal(new IPEndPoint(IPAddress.Parse("10.1.2.3"), 81), new Uri("http://10.1.2.3:81").ToIPEndPoint());
        Assert.Equal(new IPEndPoint(IPAddress.Loopback, 443), new Uri("https://LocalHost").ToIPEndPoint());
        Assert.Equal(new IPEndPoint(IPAddress.IPv6Any, 80), new Uri("http://[::]").ToIPEndPoint());
        Assert.Throws<ArgumentException>(() => new Uri("ftp://localhost").ToIPEndPoint());

        var query = new Query();
        // As traced at 892, a bare name is kept with a null value and an empty name is dropped. A
        // null value with no third argument is dropped. -1 equal to its third argument is dropped,
        // but 0 is kept. A null string with the third argument "none" is kept with a null value.
        var parameters = new UriQueryParameterBuilder()
            .AddParameter("bare").AddParameter("")
            .AddParameter<int?>(null, "skipped").AddParameter(0, "zero", -1).AddParameter(-1, "marker", -1)
            .AddParameter<string>(null, "nullValue", "none")
            .AddParameter(() => query.Page)
            .GetParameters();
        Assert.Equal([new("bare", null), new("zero", "0"), new("nullValue", null), new("Page", "3")], parameters);
        // The lambda has to read an instance member. A static property or a constant throws
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => new UriQueryParameterBuilder().AddParameter(() => Query.Static));
        Assert.Throws<ArgumentException>(() => new UriQueryParameterBuilder().AddParameter(() => 5));
    }

    [Fact]
    public void TextHelpers_FormatAndAppend()
    {
        // {name} matches the Name property ignoring case, and {0} takes the next argument.
        Assert.Equal("Ann has 3", "{name} has {0}".NamedFormat(new { Name = "Ann" }, 3));
        // A null property value becomes empty text, and an unknown name is left as it is.
        Assert.Equal("x =  {missing}", "x = {Value} {missing}".NamedFormat(new { Value = (string?)null }));
        // A null object leaves the text untouched.
        Assert.Equal("{0}", "{0}".NamedFormat(null));

        // The default delimiter is a comma. Existing text counts as a first item, and empty or
        // whitespace items are skipped.
        Assert.Equal("pre,a,b", new StringBuilder("pre").AppendWithDelimiter(["a", " ", "b"]).ToString());
        Assert.Equal("a; b", new StringBuilder().AppendWithDelimiter(["a", "", "b"], "; ").ToString());
        // The single-item form adds the delimiter only when the builder already has text.
        Assert.Equal("a|b", new StringBuilder().AppendWithDelimiter("a", '|').AppendWithDelimiter("b", '|').ToString());
    }

    [Flags]
    enum Access { None = 0, Read = 1, Write = 2 }
    /// <summary>
    /// Read matches read by name ignoring case, even though the values differ (1 and 7). Write has
    /// no name in Other and maps to Extra by its value 2.
    /// </summary>
    enum Other { read = 7, Extra = 2 }

    [Fact]
    public void CollectionHelpers_ArraysAccountsAndEnums()
    {
        // Items are joined inside brackets, comma by default, but an empty array gives empty text,
        // not "[]".
        Assert.Equal("[1,2,3]", ArrayHelp.JoinToText([1, 2, 3]));
        Assert.Equal("[1 - 2]", ArrayHelp.JoinToText([1, 2], " - "));
        Assert.Equal(string.Empty, ArrayHelp.JoinToText(Array.Empty<int>()));
        // IsEmpty treats null as empty and also works on a lazy sequence.
        Assert.True(ArrayHelp.IsEmpty<int>(null!));
        Assert.True(Enumerable.Empty<int>().Where(i => i > 0).IsEmpty());
        Assert.False(new[] { 1 }.IsEmpty());
        IList<int> items = [1];
        // AddRange appends and returns the same list, for Collection<T> too.
        Assert.Equal([1, 2, 3], items.AddRange([2, 3]));
        Assert.Equal([1, 2], new System.Collections.ObjectModel.Collection<int> { 1 }.AddRange([2]));
        // ShadowClone gives a separate list, so adding 4 to it leaves the original with three
        // items.
        var clone = items.ShadowClone();
        clone.Add(4);
        Assert.Equal([1, 2, 3], items);
        Assert.Equal([1, 2, 3, 4], clone);

        // The account is split at the backslash. A leading backslash gives an empty domain, and no
        // backslash gives a null domain.
        Assert.Equal(new Tuple<string?, string>("DOMAIN", "user"), DomainHelp.ParseAccount(@"DOMAIN\user"));
        Assert.Equal(new Tuple<string?, string>("", "user"), DomainHelp.ParseAccount(@"\user"));
        Assert.Equal(new Tuple<string?, string>(null, "user"), DomainHelp.ParseAccount("user"));

        Assert.Equal(Other.read, EnumHelp.ConvertTo<Access, Other>(Access.Read));
        Assert.Equal(Other.Extra, EnumHelp.ConvertTo<Access, Other>(Access.Write));
        Assert.True((Access.Read | Access.Write).HasAnyFlag(Access.Write));
        // None has no bits in common with Read, so the result is false.
        Assert.False(Access.Read.HasAnyFlag(Access.None));
    }

    [Fact]
    public void ServerErrors_SeverityCloneAndMessages()
    {
        var error = new ServerError { Code = "E1", Message = "Failed" };
        // Without details the severity is Error. With only an Information detail it is
        // Information, and once an Error detail is added it is Error again.
        Assert.Equal(ServerError.Severities.Error, error.DecideSeverity());
        error.AddDetail(new() { Severity = ServerError.Severities.Information, Message = "note" });
        Assert.Equal(ServerError.Severities.Information, error.DecideSeverity());
        error.AddDetails([new() { Severity = ServerError.Severities.Error, Message = "bad" }]);
        Assert.Equal(ServerError.Severities.Error, error.DecideSeverity());

        // The clone gets a new Details list that holds the same detail objects.
        var clone = error.Clone();
        Assert.Equal(("E1", "Failed"), (clone.Code, clone.Message));
        Assert.NotSame(error.Details, clone.Details);
        Assert.Same(error.Details![1], clone.Details![1]);

        // The message is the error text plus Strings.ErrorCode=code, then each detail's message on
        // its own line. A model-state message is a header line, then one line per field with that
        // field's messages joined with no separator.
        Assert.Equal($"Failed {Strings.ErrorCode}=E1{Environment.NewLine}note{Environment.NewLine}bad", new ServerErrorException(error).Message);
        var modelState = new ModelStateError { Details = new() { ["Name"] = ["required", "short"], ["Age"] = ["range"] } };
        Assert.Equal($"{Strings.ModelStateError}{Environment.NewLine}requiredshort{Environment.NewLine}range", new ModelStateException(modelState).Message);

        // The kind, the resource name and the assembly name are filled in; without them the
        // message is shorter. A Uri with a kind leaves two spaces where the assembly name would
        // go.
        Assert.Equal("Icon embedded resource a.png in App not exist.", new ResourceNotFoundException("a.png", "App", "icon").Message);
        Assert.Equal("Embedded resource a.png not exist.", new ResourceNotFoundException("a.png").Message);
        Assert.Equal("Icon  resource http://h/a.png not exist.", new ResourceNotFoundException(new Uri("http://h/a.png"), "Icon").Message);
    }

    class Properties(Dictionary<string, string> values) : ExtendedPropertyParser(values)
    {
        public double? Ratio { get => GetDoubleValue("Ratio"); set => SetDoubleValue("Ratio", value, "0.0"); }
        public bool? Enabled { get => GetBoolValue("Enabled"); set => SetBoolValue("Enabled", value); }
        public int? Count { get => GetIntValue("Count"); set => SetIntValue("Count", value); }
        public string? Text { get => GetTextValue("Text"); set => SetTextValue("Text", value); }
    }

    [Fact]
    public void ExtendedPropertyParser_TypedGetAndSet()
    {
        // Empty text reads as null for an int but stays "" for text.
        var values = new Dictionary<string, string> { ["Count"] = "", ["Text"] = "" };
        var properties = new Properties(values);
        Assert.Null(properties.Count);
        Assert.Equal("", properties.Text);
        Assert.Null(properties.Ratio);

        // The format "0.0" rounds the stored text, so 1.26 is written as "1.3" and read back as
        // 1.3.
        properties.Ratio = 1.26;
        properties.Enabled = true;
        properties.Count = 4;
        // Setting null removes the key, so "Text" is missing from the dictionary checked below;
        // true is stored as "True".
        properties.Text = null;

        Assert.Equal(1.3, properties.Ratio);
        Assert.True(properties.Enabled);
        Assert.Equal(4, properties.Count);
        Assert.Equal(new Dictionary<string, string> { ["Count"] = "4", ["Ratio"] = 1.3.ToString(), ["Enabled"] = "True" }, values);
        values["Count"] = "x";
        // Text that isn't a number throws FormatException when read.
        Assert.Throws<FormatException>(() => properties.Count);
    }
}
