using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace PelsaRex.LibX.Core;

/// <summary>
/// Represents a time part structure
/// </summary>
public class TimePart : IComparable
{
	/// <summary>
	/// Hour
	/// </summary>
	public int Hour { get; set; }
	/// <summary>
	/// Minute
	/// </summary>
	public int Minute { get; set; }
	/// <summary>
	/// Seconds
	/// </summary>
	public int Second { get; set; }
	/// <summary>
	/// Initializes a new instance of <see cref="TimePart"/>
	/// </summary>
	/// <param name="hour"></param>
	/// <param name="minute"></param>
	/// <param name="second"></param>
	public TimePart(int? hour = null, int? minute = null, int? second = null)
	{
		// Each part is set only when given, so omitted parts stay 0 and no range check is made;
		// values such as 25 hours or 90 minutes are kept as given.
		if (hour is not null)
		{
			Hour = hour.Value;
		}

		if (minute is not null)
		{
			Minute = minute.Value;
		}

		if (second is not null)
		{
			Second = second.Value;
		}
	}

	/// <summary>
	/// Initializes a new instance of <see cref="TimePart"/>
	/// </summary>
	/// <param name="dateTime"></param>
	public TimePart(DateTime dateTime)
	{
		SetTime(dateTime);
	}

	/// <summary>
	/// Initializes a new instance of <see cref="TimePart"/>
	/// </summary>
	/// <param name="timePart"></param>
	public TimePart(TimePart timePart) : this(timePart.Hour, timePart.Minute, timePart.Second)
	{
	}

	/// <summary>
	/// Get <see cref="DateTime"/> with the assigned date and current time
	/// </summary>
	/// <param name="datePart">Target date</param>
	/// <returns></returns>
	public DateTime GetDateTime(DateTime datePart)
	{
		return new DateTime(datePart.Year, datePart.Month, datePart.Day, Hour, Minute, Second);
	}

	/// <summary>
	/// Set time of <see cref="DateTime"/>
	/// </summary>
	/// <param name="dateTime"></param>
	public void SetTime(DateTime dateTime)
	{
		Hour = dateTime.Hour;
		Minute = dateTime.Minute;
		Second = dateTime.Second;
	}

	/// <summary>
	/// Add times to current time
	/// </summary>
	/// <param name="hour"></param>
	/// <param name="minute"></param>
	/// <param name="sec"></param>
	/// <returns></returns>
	public TimePart AddTime(int hour, int minute, int sec)
	{
		// Both times are flattened to seconds so carries between parts fall out of the division
		// below, e.g. 10:50:30 plus 0:20:45 is 39030 + 1245 = 40275 seconds, which gives 11:11:15.
		var sec1 = Hour * 60 * 60 + Minute * 60 + Second;
		var sec2 = hour * 60 * 60 + minute * 60 + sec;
		var secTotal = sec1 + sec2;

		// Hours are not wrapped at 24, so 23:00:00 plus 2 hours gives 25:00:00.
		var hours = secTotal / 3600;
		var minutes = (secTotal / 60) % 60 ;
		var secs = secTotal % 60;

		return new TimePart(hours, minutes, secs);

	}

	/// <summary>
	/// Total minutes of time(don't care about second)
	/// </summary>
	public int TotalMinutes
	{
		get
		{
			// Seconds are dropped, so 01:30:59 gives 90.
			return Hour * 60 + Minute;
		}
	}


	/// <inheritdoc/>
	public override bool Equals(object? obj)
	{
		if (this == obj)
		{
			return true;
		}

		if (obj is null)
		{
			return false;
		}

		if (obj is not TimePart time)
		{
			return false;
		}

		if (time.Hour == Hour && time.Minute == Minute && time.Second == Second)
		{
			return true;
		}

		return false;
	}

	/// <inheritdoc/>
	public static bool operator >=(TimePart t1, TimePart t2) => t1.CompareTo(t2) >= 0;
	/// <inheritdoc/>
	public static bool operator >(TimePart t1, TimePart t2) => t1.CompareTo(t2) > 0;
	/// <inheritdoc/>
	public static bool operator <=(TimePart t1, TimePart t2) => t1.CompareTo(t2) <= 0;
	/// <inheritdoc/>
	public static bool operator <(TimePart t1, TimePart t2) => t1.CompareTo(t2) < 0;

	/// <inheritdoc/>
	public override int GetHashCode()
	{
		// This is the number of seconds since midnight, and CompareTo relies on it for ordering;
		// changing it changes every comparison operator.
		return Hour * 60 * 60 + Minute * 60 + Second;
	}

	/// <inheritdoc/>
	public int CompareTo(object? obj)
	{
		// Ordering compares hash codes, so comparing with a non-TimePart object compares against
		// that object's hash code; a null argument sorts before this value.
		return System.Collections.Comparer.Default.Compare(GetHashCode(), obj is null ? null : obj.GetHashCode());
	}

	/// <summary>
	/// Parses the specified text(hh:mm:ss) and constructs a <see cref="TimePart"/>.
	/// </summary>
	/// <param name="text"></param>
	/// <returns></returns>
	public static TimePart Parse(string text)
	{
		// Missing trailing parts stay 0, so "08" parses as 08:00:00; a non-numeric part makes
		// int.Parse throw.
		string[] times = text.Split(':');
		var timePart = new TimePart();
		if (times.Length > 0)
		{
			timePart.Hour = int.Parse(times[0]);
		}

		if (times.Length > 1)
		{
			timePart.Minute = int.Parse(times[1]);
		}

		if (times.Length > 2)
		{
			timePart.Second = int.Parse(times[2]);
		}

		return timePart;
	}

	/// <inheritdoc/>
	public override string ToString()
	{
		return ToString(DateTimeHelp.TruncateModes.Second);
	}

	/// <inheritdoc cref="ToString()"/>
	/// <param name="mode"></param>
	public string ToString(DateTimeHelp.TruncateModes mode)
	{
		return mode switch
		{
			DateTimeHelp.TruncateModes.Minute => $"{Hour:D02}:{Minute:D02}",
			DateTimeHelp.TruncateModes.Hour => $"{Hour:D02}",
			_ => $"{Hour:D02}:{Minute:D02}:{Second:D02}",
		};
	}
}
/// <summary>
/// Time part interval
/// </summary>
public class TimePartInterval
{
	/// <summary>
	/// Create a new instance of <see cref="TimePartInterval"/>
	/// </summary>
	/// <param name="beginTime"></param>
	/// <param name="endTime"></param>
	public TimePartInterval(TimePart? beginTime = null, TimePart? endTime = null)
	{
		BeginTime = beginTime ?? new TimePart();
		EndTime = endTime ?? new TimePart();
	}

	/// <summary>
	/// Get/Set the begin time
	/// </summary>
	public TimePart? BeginTime { get; set; }
	/// <summary>
	/// Get/Set the end time
	/// </summary>
	public TimePart? EndTime { get; set; }
	/// <summary>
	/// Whether current interval is empty
	/// </summary>
	public bool IsEmpty => BeginTime?.Equals(EndTime) ?? EndTime is null;

	/// <summary>
	/// Whether both <see cref="BeginTime"/> and <see cref="EndTime"/> is <c>non-empty</c>
	/// </summary>
	[System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(BeginTime), nameof(EndTime))]
	public bool IsClosed => BeginTime is not null && EndTime is not null;

	/// <summary>
	/// Whether current interval across two days
	/// </summary>
	/// <remarks>
	/// e.g : 21:00 to 1:00 of next day
	/// </remarks>
	public bool IsCrossDay
	{
		get
		{
			// A span that is closed and not empty crosses midnight exactly when it begins after it
			// ends, e.g. 21:00~01:00.
			return !IsEmpty && IsClosed && BeginTime > EndTime;
		}
	}

	/// <inheritdoc/>
	public override bool Equals(object? obj)
	{
		if (this == obj)
		{
			return true;
		}

		if (obj is null)
		{
			return false;
		}

		if (obj is not TimePartInterval interval)
		{
			return false;
		}

		// Equality goes through the packed hash below, so seconds are ignored and two intervals
		// that differ only in seconds compare equal.
		return GetHashCode() == interval.GetHashCode();
	}

	/// <inheritdoc/>
	public override int GetHashCode()
	{
		// Each hour and minute gets its own byte: begin hour in bits 24 and up, begin minute at
		// 16, end hour at 8, end minute at 0. This stays unique only while each value is below
		// 256.
		var result = 0;
		if (BeginTime is not null)
		{
			result |= BeginTime.Hour << 24;
			result |= BeginTime.Minute << 16;
		}

		if (EndTime is not null)
		{
			result |= EndTime.Hour << 8;
			result |= EndTime.Minute;
		}

		return result;
	}

	#region common methods
	/// <summary>
	/// Get count of non-empty intervals
	/// </summary>
	/// <param name="intervals"></param>
	/// <returns></returns>
	public static int GetNonEmptyCount(TimePartInterval[] intervals)
	{
		if (intervals.IsEmpty())
		{
			return 0;
		}

		// Null entries in the array are skipped rather than counted.
		return intervals.Where(Interval => Interval is not null && !Interval.IsEmpty).Count();
	}

	/// <inheritdoc/>
	public override string ToString() => this.ToString(DateTimeHelp.TruncateModes.Second);

	/// <inheritdoc/>
	public string ToString(DateTimeHelp.TruncateModes mode) =>
		(BeginTime?.ToString(mode) ?? string.Empty) +
		"~" +
		(EndTime?.ToString(mode) ?? string.Empty);
	#endregion
}
