/*
 * Truncates a DateTime to a chosen unit and moves it to the first or last second of a year, month,
 * day, hour or minute; the adjusting step is built on the truncation. Also tells whether a boxed
 * value is null or a default date, and turns weekdays into bracketed abbreviated names in the
 * current culture.
 */
using System;
using System.Globalization;
using System.Linq;

namespace PelsaRex.LibX.Core
{
    public static class DateTimeHelp
    {
        /// <summary>
        /// Each mode keeps the named unit and the larger ones and zeroes the rest; Date drops the
        /// time of day.
        /// </summary>
        public enum TruncateModes
        {
            /// <summary>
            /// 不截斷
            /// </summary>
            NoTruncate,

            /// <summary>
            /// 截至秒
            /// </summary>
            Second,

            /// <summary>
            /// 截至分
            /// </summary>
            Minute,

            /// <summary>
            /// 截至小時
            /// </summary>
            Hour,

            /// <summary>
            /// 截去時間
            /// </summary>
            Date,

            /// <summary>
            /// 截月
            /// </summary>
            Month,

            /// <summary>
            /// 截年
            /// </summary>
            Year,
        }

        /// <summary>
        /// The unit whose first or last moment AdjustDateTime moves to.
        /// </summary>
        public enum Precisions
        {
            /// <summary>
            /// Year
            /// </summary>
            Year,

            /// <summary>
            /// Month
            /// </summary>
            Month,

            /// <summary>
            /// Day
            /// </summary>
            Day,

            /// <summary>
            /// Hour
            /// </summary>
            Hour,

            /// <summary>
            /// Minute
            /// </summary>
            Minute,

            /// <summary>
            /// Second
            /// </summary>
            Second,
        }

        /// <summary>
        /// 截斷成時間
        /// </summary>
        public static DateTime TruncateDateTime(DateTime dateTime 
            , TruncateModes truncateMode)
        {
            // NoTruncate returns the input untouched. Date keeps the input's Kind. The other cases
            // build a new DateTime whose Kind is Unspecified. Every case except NoTruncate drops
            // the sub-second ticks.
            switch (truncateMode)
            {
                case TruncateModes.NoTruncate:
                    return dateTime;
                    
                case TruncateModes.Second:
                    // Example: 10:20:30.500 becomes 10:20:30.
                    return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 
                        dateTime.Minute, dateTime.Second);

                case TruncateModes.Minute:
                    return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 
                        dateTime.Minute, 0);

                case TruncateModes.Hour:
                    return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 
                        dateTime.Hour, 0, 0);

                case TruncateModes.Date:
                    return dateTime.Date;

                case TruncateModes.Month:
                    // The day is forced to 1, so any day of a month maps to the 1st at midnight.
                    return new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0);

                case TruncateModes.Year:
                    return new DateTime(dateTime.Year, 1, 1, 0, 0, 0);

                default:
                    return dateTime;
            }
        }

        public enum AdjustModes
        {
            /// <summary>
            /// 不調整
            /// </summary>
            NoAdjust,

            /// <summary>
            /// 往起始時間調整
            /// </summary>
            ToFirstTime,

            /// <summary>
            /// 往結束時間調整
            /// </summary>
            ToLastTime,
        }

        /// <summary>
        /// 調整時間至
        /// </summary>
        public static DateTime AdjustDateTime(DateTime dateTime
            , AdjustModes adjustMode
            , Precisions precision)
        {
            if (adjustMode == AdjustModes.NoAdjust) return dateTime;

            // The last time of a unit is one second before the next unit starts. So the end values
            // are whole seconds and leave out the fraction of that final second.
            var lengthTimeSpan = new TimeSpan(0, 0, 0, -1);
            switch (precision)
            {
                case Precisions.Year:
                    var yearDateTime = TruncateDateTime(dateTime, TruncateModes.Year);
                    // Any adjust mode other than NoAdjust and ToFirstTime, including undefined
                    // values, takes the end-of-unit path below.
                    if (adjustMode == AdjustModes.ToFirstTime) return yearDateTime;

                    // Example: any time in a year gives the year's last day at 23:59:59.
                    return yearDateTime.AddYears(1) + lengthTimeSpan;

                case Precisions.Month:
                    var monthDateTime = TruncateDateTime(dateTime, TruncateModes.Month);
                    if (adjustMode == AdjustModes.ToFirstTime) return monthDateTime;

                    // AddMonths handles month length, so a time in a 30-day month ends on the 30th
                    // at 23:59:59.
                    return monthDateTime.AddMonths(1) + lengthTimeSpan;

                case Precisions.Day:
                    var dayDateTime = TruncateDateTime(dateTime, TruncateModes.Date);
                    if (adjustMode == AdjustModes.ToFirstTime) return dayDateTime;

                    return dayDateTime.AddDays(1) + lengthTimeSpan;

                case Precisions.Hour:
                    var hourDateTime = TruncateDateTime(dateTime, TruncateModes.Hour);
                    if (adjustMode == AdjustModes.ToFirstTime) return hourDateTime;

                    // Example: 10:20:30 with Hour gives 10:00:00 for ToFirstTime and 10:59:59 for
                    // ToLastTime.
                    return hourDateTime.AddHours(1) + lengthTimeSpan;

                case Precisions.Minute:
                    var minuteDateTime = TruncateDateTime(dateTime, TruncateModes.Minute);
                    if (adjustMode == AdjustModes.ToFirstTime) return minuteDateTime;

                    return minuteDateTime.AddMinutes(1) + lengthTimeSpan;

                case Precisions.Second:
                    var secondDateTime = TruncateDateTime(dateTime, TruncateModes.Second);
                    if (adjustMode == AdjustModes.ToFirstTime) return secondDateTime;

                    return secondDateTime.AddSeconds(1) + lengthTimeSpan;

                // Undefined precision values return the input unchanged.
                default:
                    return dateTime;
            }
        }

        /// <summary>
        /// IsNullDateTime
        /// </summary>
        public static bool IsNullDateTime(object value)
        {
            // Null counts as a null date. A DateTime or DateTimeOffset counts only when it equals
            // its default, zero value.
            if (value == null) return true;

            if (value is DateTime time)
                return time == default;

            if (value is DateTimeOffset offset)
                return offset == default;

            if (value is DateTime?)
            {
                var nullableDateTime = (DateTime?)value;
                if (nullableDateTime.HasValue)
                    return nullableDateTime.Value == default;

                return true;
            }

            if (value is DateTimeOffset?)
            {
                var nullableDateTimeOffset = (DateTimeOffset?)value;
                if (nullableDateTimeOffset.HasValue)
                    return nullableDateTimeOffset.Value == default;

                return true;
            }

            // Any other type, such as a string holding a date, is not treated as null.
            return false;
        }

        /// <summary>
        /// DayOfWeek
        /// </summary>
        public static string ToText(DayOfWeek[] weekdays, char separator = ',')
        {
            // Names come from the current culture's abbreviated day names, so the text changes
            // with the culture; in an English culture Monday and Friday give "[Mon,Fri]".
            if (weekdays.IsEmpty()) return string.Empty;

            return ArrayHelp.JoinToText(weekdays.Select(Day =>
                CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(Day)), separator);
        }
    }
}
