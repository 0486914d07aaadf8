/*
 * Appends text pieces separated by a delimiter, skipping null, empty or whitespace pieces;
 * overloads take a char or string delimiter and a single piece or a sequence.
 */
using System.Text;

namespace PelsaRex.LibX.Core
{

    public static class StringBuilderExtensions
    {

        public static StringBuilder AppendWithDelimiter(this StringBuilder sb, string content, char delimiter = ',')
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return sb;
            }
            // The delimiter goes in only when the builder already holds text, so it also precedes
            // the first piece of a non-empty builder; an empty builder given "a", " " and "b" ends
            // as "a,b".
            return sb.Append(sb.Length > 0 ? delimiter.ToString() : string.Empty).Append(content);
        }

        public static StringBuilder AppendWithDelimiter(this StringBuilder sb, IEnumerable<string> contents, char delimiter = ',')
        {

            foreach (var item in contents)
            {
                AppendWithDelimiter(sb, item, delimiter);
            }
            return sb;
        }
        public static StringBuilder AppendWithDelimiter(this StringBuilder sb, string content, string delimiter)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return sb;
            }


            return sb.Append(sb.Length > 0 ? delimiter : string.Empty).Append(content);
        }

        public static StringBuilder AppendWithDelimiter(this StringBuilder sb, IEnumerable<string> contents, string delimiter)
        {

            foreach (var item in contents)
            {
                AppendWithDelimiter(sb, item, delimiter);
            }
            return sb;
        }
    }
}
