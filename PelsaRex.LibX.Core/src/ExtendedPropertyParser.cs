/*
 * Gives subclasses typed read and write access to a string dictionary of properties. Getters parse
 * the stored text on demand. Setters write a value back as text only when it differs from what the
 * getter reads, and remove the key for null.
 */
using System.Collections.Generic;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// ExtendedPropertyParser
    /// </summary>
    public class ExtendedPropertyParser
    {
        readonly Dictionary<string, string> Properties;

        /// <summary>
        /// ctor
        /// </summary>
        public ExtendedPropertyParser(Dictionary<string, string> properties)
        {
            // The dictionary is kept by reference, so every setter changes the caller's dictionary
            // too.
            Properties = properties;
        }

        /// <summary>
        /// GetDoubleValue
        /// </summary>
        protected double? GetDoubleValue(string token)
        {
            // A missing key or empty text gives null; any other text must parse under the current
            // culture, or double.Parse throws.
            if (!Properties.TryGetValue(token, out var text)
                || string.IsNullOrEmpty(text)) return null;

            return double.Parse(text);
        }

        /// <summary>
        /// GetBoolValue
        /// </summary>
        protected bool? GetBoolValue(string token)
        {
            if (!Properties.TryGetValue(token, out var text)
                || string.IsNullOrEmpty(text)) return null;

            return bool.Parse(text);
        }

        /// <summary>
        /// GetIntValue
        /// </summary>
        protected int? GetIntValue(string token)
        {
            if (!Properties.TryGetValue(token, out var text)
                || string.IsNullOrEmpty(text)) return null;

            return int.Parse(text);
        }

        /// <summary>
        /// GetTextValue
        /// </summary>
        protected string? GetTextValue(string token)
        {
            // Unlike the typed getters, an empty string is returned as is, not as null.
            if (!Properties.TryGetValue(token, out var text))
                return null;

            return text;
        }

        /// <summary>
        /// SetDoubleValue
        /// </summary>
        protected void SetDoubleValue(string token, double? value, string? formater = null)
        {
            // The stored text is read and parsed first, so it must be valid. Example: with "n"
            // stored as "", setting null reads null, sees no change, and leaves the empty entry in
            // place.
            if (GetDoubleValue(token) == value) return;

            // The value is written with the given format string, or the default format when that
            // is null, under the current culture.
            if (value != null)
                Properties[token] = value.Value.ToString(formater);
            else
                Properties.Remove(token);
        }

        /// <summary>
        /// SetBoolValue
        /// </summary>
        protected void SetBoolValue(string token, bool? value)
        {
            if (GetBoolValue(token) == value) return;

            if (value != null)
                Properties[token] = value.Value.ToString();
            else
                Properties.Remove(token);
        }

        /// <summary>
        /// SetIntValue
        /// </summary>
        protected void SetIntValue(string token, int? value)
        {
            if (GetIntValue(token) == value) return;

            if (value != null)
                Properties[token] = value.Value.ToString();
            else
                Properties.Remove(token);
        }

        /// <summary>
        /// SetTextValue
        /// </summary>
        protected void SetTextValue(string token, string? value)
        {
            if (GetTextValue(token) == value) return;

            if (value != null)
                Properties[token] = value;
            else
                Properties.Remove(token);
        }
    }
}
