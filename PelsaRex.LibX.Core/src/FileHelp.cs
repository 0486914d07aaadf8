/*
 * Reads a JSON embedded resource into an object, and expands {format} placeholders in a file name
 * pattern with a date formatted by those formats.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using PelsaRex.LibX.Core.Globalization;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// 資料檔處理
    /// </summary>
    public static class FileHelp
    {
        /// <summary>
        /// 取得內嵌資源
        /// </summary>
        public static T? GetFromResource<T>(string resXname,
            Assembly? assembly = null,
            JsonSerializerOptions? option = null)
        {
            // With no assembly given, the assembly of the method that calls GetFromResource is
            // searched; a missing resource name yields default.
            using var resStream = (assembly ?? Assembly.GetCallingAssembly()).GetManifestResourceStream(resXname);
            if (resStream == null)
                return default;

            return JsonHelp.Deserialize<T>(resStream, option);
        }

        /// <summary>
        /// 轉換 file pattern
        /// </summary>
        public static string ConvertFilePattern(string filePattern, DateTime dateTime)
        {
            var result = filePattern;

            var pos = 0;
            var beginPos = result.IndexOf('{', pos);
            if (beginPos != Defines.NotFindIndex)
            {
                DateTimeFormatInfo? calendarFormatInfo = null;

                pos = result.IndexOf('}', beginPos);
                while (beginPos != Defines.NotFindIndex && pos != Defines.NotFindIndex)
                {
                    var format = result.Substring(beginPos + 1, pos - beginPos - 1);

                    var convertedFormat = format;
                    // The calendar is chosen from the first placeholder only. If it contains
                    // "YYY", the Taiwan calendar is used and Y becomes y in that placeholder;
                    // later placeholders reuse this calendar without the Y conversion.
                    if (calendarFormatInfo == null)
                    {
                        var calendar = GlobalizationHelp.CalendarFormat.GregorianCalendar;
                        if (convertedFormat.Contains("YYY", StringComparison.CurrentCulture))
                        {
                            calendar = GlobalizationHelp.CalendarFormat.TaiwanCalendar;
                            convertedFormat = convertedFormat.Replace('Y', 'y');
                        }

                        calendarFormatInfo = GlobalizationHelp.GetCalendar(new DateTimeFormatInfo(),
                            calendar, "yyyy/MM", "yyyy/MM", "/", null, null);
                    }

                    // Every occurrence of the same placeholder is replaced at once. Example:
                    // "app_{yyyyMMdd}.log" becomes "app_", then the formatted date, then ".log".
                    var text = dateTime.ToString(convertedFormat, calendarFormatInfo);
                    result = result.Replace('{' + format + '}', text);
                    // The search resumes after the inserted text, so braces produced by the
                    // formatted date are not treated as new placeholders. A pattern that ends in a
                    // placeholder stops the loop.
                    pos = beginPos + text.Length;

                    if (pos >= result.Length) break;

                    beginPos = result.IndexOf('{', pos);
                    if (beginPos != Defines.NotFindIndex) pos = result.IndexOf('}', beginPos);
                }
            }

            return result;
        }
    }
}
