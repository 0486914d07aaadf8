/*
 * Converts between enum types by name and tests enum flags by their numeric values.
 */
using System;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// EnumHelp
    /// </summary>
    public static class EnumHelp
    {
        /// <summary>
        /// ConvertTo
        /// </summary>
        public static TTarget ConvertTo<TSource, TTarget>(TSource source)
            where TSource : struct, IConvertible
            where TTarget : struct, IConvertible
        {
            // Matching is by name, ignoring case. When the name has no match in TTarget, the value
            // is unboxed as int and reboxed as TTarget.
            return Enum.TryParse(source.ToString(), true, out TTarget target) ?
                target : (TTarget)(object)(int)(object)source;
        }

        /// <summary>
        /// flag
        /// </summary>
        public static bool HasAnyFlag<T>(this T value, T flags)
            where T : Enum
        {
            var intValue = Convert.ToInt64(value);
            var intFlags = Convert.ToInt64(flags);

            return (intValue & intFlags) != 0;
        }
    }
}
