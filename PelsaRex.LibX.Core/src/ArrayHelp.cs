/*
 * Extension helpers for lists and sequences: appending, emptiness checks that avoid enumeration
 * when a count is available, bracketed text joins built on those checks, and a shallow copy of a
 * list into a new List.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// ArrayHelp
    /// </summary>
    public static class ArrayHelp
    {
        /// <summary>
        /// AddRange
        /// </summary>
        public static IList<T> AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            // A List<T> uses its own bulk AddRange, while any other IList gets items added one at
            // a time. The same list is returned for chaining.
            if (list is List<T> collection)
                collection.AddRange(items);
            else
                foreach (var item in items)
                    list.Add(item);

            return list;
        }

        /// <summary>
        /// IsEmpty
        /// </summary>
        public static bool IsEmpty<T>([NotNullWhen(false)] this IEnumerable<T> source)
        {
            // Null counts as empty, which is why the parameter is marked NotNullWhen(false).
            if (source == null) return true;

            if (source is ICollection<T> collection) return collection.Count == 0;
            if (source is IReadOnlyCollection<T> readOnlyCollection) return readOnlyCollection.Count == 0;

            return !source.Any();
        }

        /// <summary>
        /// JoinToText
        /// </summary>
        public static string JoinToText<T>(IEnumerable<T> values, char separator = ',')
        {
            // Null or empty input yields an empty string with no brackets; otherwise the values 1
            // and 2 give "[1,2]".
            if (values.IsEmpty()) return string.Empty;

            return '[' + string.Join(separator, values) + ']';
        }

        /// <summary>
        /// JoinToText
        /// </summary>
        public static string JoinToText<T>(IEnumerable<T> values, string separator)
        {
            if (values.IsEmpty()) return string.Empty;

            return '[' + string.Join(separator, values) + ']';
        }

        /// <summary>
        /// 影子複製
        /// </summary>
        public static IList<T> ShadowClone<T>(this IList<T> src)
        {
            var arr = src.ToArray();
            var len = arr.Length;

            // The copy shares its element objects with src; only the list itself is new. SetCount
            // sizes the list without filling it, and CopyTo then writes every slot through the
            // span.
            var list = new List<T>(len);

            CollectionsMarshal.SetCount(list, len);
            var span = CollectionsMarshal.AsSpan(list);

            arr.CopyTo(span);

            return list;
        }
    }
}
