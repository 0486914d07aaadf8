/*
 * Tests that SymmetricEncryption round-trips bytes and text and serves as a two-way lookup. It
 * also checks Taiwan and Gregorian year tokens in file patterns, reflective get and set of a
 * field, a property and an indexer key, raising an event by name, checks on closed generic
 * interfaces, and the timeout message of TaskHelp.WaitSync.
 */
using System.Text;
using PelsaRex.LibX.Core;
using PelsaRex.LibX.Core.Crypto;
using PelsaRex.LibX.Core.Threading;
using static PelsaRex.LibX.Core.ReflectionHelp;

namespace PelsaRex.Tests;

public class CoreTests
{
    [Fact]
    public void SymmetricEncryption_RoundTrips_BytesTextAndLookup()
    {
        using var encryption = new SymmetricEncryption();
        // The text is longer than one block, so more than one block is encrypted.
        var data = Encoding.UTF8.GetBytes("more than one block of plain text");

        var cipher = encryption.Encrypt(data);
        Assert.NotEqual(data, cipher);
        Assert.Equal(data, encryption.Decrypt(cipher));
        // The string overloads round-trip non-ASCII text.
        Assert.Equal("密碼 text", encryption.Decrypt(encryption.Encrypt("密碼 text")));

        ILookup lookup = encryption;
        // ReverseLookup turns a value into a key, and Lookup turns the key back into the value. A
        // key that isn't base64 text gives false instead of throwing.
        Assert.True(lookup.ReverseLookup("plain", out var key));
        Assert.True(lookup.Lookup(key, out var value));
        Assert.Equal("plain", value);
        Assert.False(lookup.Lookup("not base64!", out _));
    }

    [Fact]
    public void ConvertFilePattern_UsesTaiwanCalendarForYYY_AndGregorianOtherwise()
    {
        var day = new DateTime(2026, 12, 14);
        // YYY takes the Taiwan year, 2026 − 1911 = 115, so 2026-12-14 gives "1151214". yyyy keeps
        // the Gregorian 2026.
        Assert.Equal("log_1151214.txt", FileHelp.ConvertFilePattern("log_{YYYMMdd}.txt", day));
        Assert.Equal("log_20261214.txt", FileHelp.ConvertFilePattern("log_{yyyyMMdd}.txt", day));
    }

    class Sample
    {
        private int count = 1;
        public string Name { get; set; } = "a";
        private readonly Dictionary<string, string> items = [];
        public string this[string key] { get => items[key]; set => items[key] = value; }
        public event EventHandler<EventArgs>? Changed;
        public int Count => count;
        public bool HasListener => Changed != null;
    }

    [Fact]
    public void ReflectionHelp_GetsAndSetsFieldPropertyAndIndexer_AndRaisesEvent()
    {
        var sample = new Sample();
        // The private field is reached by name. For MemberScopes.Indexer the name "key" is used as
        // the indexer's key.
        SetMemberData(sample, "count", 5);
        SetMemberData(sample, "Name", "b");
        SetMemberData(sample, "key", "value", MemberScopes.Indexer);

        Assert.Equal(5, GetMemberData<int>(sample, "count"));
        Assert.Equal("b", GetMemberData<string>(sample, "Name"));
        Assert.Equal("value", GetMemberData<string>(sample, "key", MemberScopes.Indexer));
        // An unknown member name throws ArgumentException.
        Assert.Throws<ArgumentException>(() => GetMemberData<int>(sample, "missing"));

        object? sender = null;
        sample.Changed += (s, e) => sender = s;
        // RaiseEvent calls the handlers with the object itself as sender.
        RaiseEvent(sample, "Changed", EventArgs.Empty);
        Assert.Same(sample, sender);

        Assert.True(IsImplement<List<int>, IEnumerable<int>>());
        // The check compares closed type arguments, so List<int> counts as IEnumerable<int> but
        // not as IEnumerable<string>.
        Assert.False(IsImplement<List<int>, IEnumerable<string>>());
    }

    [Fact]
    public void WaitSync_TimeoutMessageCarriesTheSeconds()
    {
        var never = new TaskCompletionSource<int>().Task;
        // The task never completes, so the wait times out after 1 second and the message states
        // the time in seconds.
        var e = Assert.Throws<TimeoutException>(() => TaskHelp.WaitSync(never, TimeSpan.FromSeconds(1)));
        Assert.Contains("1 second", e.Message);
    }
}
