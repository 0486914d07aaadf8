/*
 * Tests the DateTimeHelp truncation, adjustment, null checks and text output, the TimePart and
 * TimePartInterval value types, and the timed state changes of SessionMonitorService. A fixed
 * moment in February of the leap year 2024 makes month ends and millisecond dropping visible. The
 * session monitor test waits in real time, up to a few seconds, for its yellow state.
 */
using System.Globalization;
using PelsaRex.LibX.Core;
using static PelsaRex.LibX.Core.DateTimeHelp;
using static PelsaRex.LibX.Core._SessionMonitor;

namespace PelsaRex.Tests;

public class TimeTests
{
    /// <summary>
    /// 2024 is a leap year, so the Month case ends on February 29; the 750 ms show that Second
    /// truncation drops the milliseconds.
    /// </summary>
    static readonly DateTime Moment = new(2024, 2, 14, 10, 15, 42, 750);

    [Fact]
    public void DateTimeHelp_TruncatesAndAdjustsAtEachPrecision()
    {
        Assert.Equal(Moment, TruncateDateTime(Moment, TruncateModes.NoTruncate));
        Assert.Equal(new DateTime(2024, 2, 14, 10, 15, 42), TruncateDateTime(Moment, TruncateModes.Second));
        Assert.Equal(new DateTime(2024, 2, 14, 10, 15, 0), TruncateDateTime(Moment, TruncateModes.Minute));
        Assert.Equal(new DateTime(2024, 2, 14, 10, 0, 0), TruncateDateTime(Moment, TruncateModes.Hour));
        Assert.Equal(new DateTime(2024, 2, 14), TruncateDateTime(Moment, TruncateModes.Date));
        Assert.Equal(new DateTime(2024, 2, 1), TruncateDateTime(Moment, TruncateModes.Month));
        Assert.Equal(new DateTime(2024, 1, 1), TruncateDateTime(Moment, TruncateModes.Year));

        Assert.Equal(Moment, AdjustDateTime(Moment, AdjustModes.NoAdjust, Precisions.Year));
        (Precisions Precision, DateTime First, DateTime Last)[] cases =
        [
            (Precisions.Year, new(2024, 1, 1), new(2024, 12, 31, 23, 59, 59)),
            (Precisions.Month, new(2024, 2, 1), new(2024, 2, 29, 23, 59, 59)),
            (Precisions.Day, new(2024, 2, 14), new(2024, 2, 14, 23, 59, 59)),
            (Precisions.Hour, new(2024, 2, 14, 10, 0, 0), new(2024, 2, 14, 10, 59, 59)),
            (Precisions.Minute, new(2024, 2, 14, 10, 15, 0), new(2024, 2, 14, 10, 15, 59)),
            (Precisions.Second, new(2024, 2, 14, 10, 15, 42), new(2024, 2, 14, 10, 15, 42)),
        ];
        foreach (var (precision, first, last) in cases)
        {
            // ToLastTime ends at whole seconds, for example 23:59:59 with no fraction; at Second
            // precision, first and last are both 10:15:42.
            Assert.Equal(first, AdjustDateTime(Moment, AdjustModes.ToFirstTime, precision));
            Assert.Equal(last, AdjustDateTime(Moment, AdjustModes.ToLastTime, precision));
        }
    }

    [Fact]
    public void DateTimeHelp_IsNullDateTime_AndToText()
    {
        // A null value, the default DateTime, the default DateTimeOffset and a null nullable all
        // count as null; a non-empty string does not.
        Assert.True(IsNullDateTime(null!));
        Assert.True(IsNullDateTime(default(DateTime)));
        Assert.True(IsNullDateTime(default(DateTimeOffset)));
        Assert.True(IsNullDateTime((DateTime?)null!));
        Assert.False(IsNullDateTime(Moment));
        Assert.False(IsNullDateTime(new DateTimeOffset(Moment)));
        Assert.False(IsNullDateTime("2024-02-14"));

        var previous = CultureInfo.CurrentCulture;
        // The invariant culture fixes the abbreviated day names to Mon and Tue.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            Assert.Equal("[Mon;Tue]", ToText([DayOfWeek.Monday, DayOfWeek.Tuesday], ';'));
            // An empty sequence gives an empty string, not "[]".
            Assert.Equal(string.Empty, ToText([]));
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }
    }

    [Fact]
    public void TimePart_ParsesAddsWithCarryComparesAndFormats()
    {
        var time = TimePart.Parse("10:50:30");
        // 10:50:30 plus 0:20:45 gives 75 seconds, which carries to 15 and adds one minute; 71
        // minutes carries to 11 and adds one hour, giving 11:11:15.
        Assert.Equal(new TimePart(11, 11, 15), time.AddTime(0, 20, 45));
        // Hours do not wrap at midnight: 23 plus 2 gives 25.
        Assert.Equal(new TimePart(25, 0, 0), new TimePart(23).AddTime(2, 0, 0));
        Assert.Equal(new TimePart(8), TimePart.Parse("08"));
        Assert.Throws<FormatException>(() => TimePart.Parse("ab:00"));
        // 10×60 + 50 = 650, with the seconds dropped.
        Assert.Equal(650, time.TotalMinutes);
        Assert.Equal(new DateTime(2024, 2, 14, 10, 50, 30), time.GetDateTime(Moment));

        Assert.True(time > new TimePart(10, 50, 29));
        Assert.True(time <= new TimePart(time));
        Assert.False(time < new TimePart(9, 59, 59));
        // Any TimePart compares greater than null.
        Assert.True(time.CompareTo(null) > 0);

        Assert.Equal("10:50:30", time.ToString());
        Assert.Equal("10:50", time.ToString(TruncateModes.Minute));
        Assert.Equal("10", time.ToString(TruncateModes.Hour));
    }

    [Fact]
    public void TimePartInterval_CrossDayEmptyAndNonEmptyCount()
    {
        var night = new TimePartInterval(new TimePart(21), new TimePart(1));
        var day = new TimePartInterval(new TimePart(9), new TimePart(17));
        var empty = new TimePartInterval();

        Assert.True(night.IsCrossDay);
        Assert.False(day.IsCrossDay);
        Assert.True(empty.IsEmpty);
        Assert.False(empty.IsCrossDay);
        // Both the null entry and the empty interval are skipped, leaving two.
        Assert.Equal(2, TimePartInterval.GetNonEmptyCount([night, empty, day, null!]));
        Assert.Equal(0, TimePartInterval.GetNonEmptyCount([]));
        Assert.Equal("21:00~01:00", night.ToString(TruncateModes.Minute));
        // An interval starting at 09:00:01 equals one starting at 09:00, so equality does not tell
        // that one-second difference apart.
        Assert.Equal(new TimePartInterval(new TimePart(9, 0, 1), new TimePart(17)), day);
    }

    [Fact]
    public void SessionMonitor_TurnsYellowByTime_ResetsStopsAndTurnsRed()
    {
        // Right after Start, TimeToRed is 59 to 60 for a SessionTimeout of 1; with a threshold of
        // 58, yellow is due within about two seconds.
        var monitor = new SessionMonitorService { SessionTimeout = 1, YellowThreshold = 58 };
        var changes = new List<StateChangedEventArgs>();
        // The lock guards the list, because the monitor may raise events from another thread while
        // the test reads it.
        monitor.StateChanged += (_, e) => { lock (changes) changes.Add(e); };

        monitor.Start();
        Assert.Equal(SessionStates.Green, monitor.State);
        Assert.InRange(monitor.TimeToRed!.Value, 59, 60);
        Assert.Throws<InvalidOperationException>(monitor.Start);
        SpinWait.SpinUntil(() => monitor.State == SessionStates.Yellow, TimeSpan.FromSeconds(4));
        Assert.Equal(SessionStates.Yellow, monitor.State);
        monitor.Reset();
        Assert.Equal(SessionStates.Green, monitor.State);
        monitor.Stop();
        Assert.Null(monitor.TimeToRed);
        Assert.False(monitor.IsStarted);
        // Reset on a stopped monitor passes silently, while a forced reset throws.
        monitor.Reset();
        Assert.Throws<InvalidOperationException>(() => monitor.Reset(force: true));

        // Four events are expected; the first and the last are Green to Green, which are raised
        // even though the colour stays the same.
        lock (changes)
            Assert.Equal([(SessionStates.Green, SessionStates.Green), (SessionStates.Green, SessionStates.Yellow),
                (SessionStates.Yellow, SessionStates.Green), (SessionStates.Green, SessionStates.Green)],
                changes.Select(e => (e.OldState, e.NewState)));

        // A zero timeout is Red at once with a TimeToRed of 0; Reset does not leave Red, a forced
        // reset throws, and only Stop returns the monitor to Green.
        var expired = new SessionMonitorService { SessionTimeout = 0 };
        expired.Start();
        Assert.Equal(SessionStates.Red, expired.State);
        Assert.Equal(0, expired.TimeToRed);
        expired.Reset();
        Assert.Equal(SessionStates.Red, expired.State);
        Assert.Throws<InvalidOperationException>(() => expired.Reset(force: true));
        expired.Stop();
        Assert.Equal(SessionStates.Green, expired.State);
    }
}
