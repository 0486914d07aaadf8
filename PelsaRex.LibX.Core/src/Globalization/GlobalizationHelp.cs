using System.Globalization;

namespace PelsaRex.LibX.Core.Globalization;

public static class GlobalizationHelp
{
    public enum CalendarFormat
    {
        GregorianCalendar,
        TaiwanCalendar,
    }

    /// <summary>
    /// A copy of the format info on the chosen calendar, with the given patterns and date separator;
    /// a null pattern is left as it is. An invariant format info refuses TaiwanCalendar, so that
    /// calendar is set on the zh-TW culture's format info instead.
    /// </summary>
    public static DateTimeFormatInfo GetCalendar(DateTimeFormatInfo formatInfo, CalendarFormat calendarFormat,
        string shortDatePattern, string yearMonthPattern, string dateSeparator,
        string? longDatePattern, string? monthDayPattern)
    {
        DateTimeFormatInfo result;
        if (calendarFormat == CalendarFormat.TaiwanCalendar)
        {
            result = (DateTimeFormatInfo)CultureInfo.GetCultureInfo("zh-TW").DateTimeFormat.Clone();
            result.Calendar = new TaiwanCalendar();
        }
        else
        {
            result = (DateTimeFormatInfo)formatInfo.Clone();
            result.Calendar = new GregorianCalendar();
        }

        result.ShortDatePattern = shortDatePattern;
        result.YearMonthPattern = yearMonthPattern;
        result.DateSeparator = dateSeparator;
        if (longDatePattern != null) result.LongDatePattern = longDatePattern;
        if (monthDayPattern != null) result.MonthDayPattern = monthDayPattern;

        return result;
    }
}
