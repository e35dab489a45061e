using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;

namespace System
{
    /// <summary>
    /// Contains extension methods applied to <see cref="string"/>.
    /// </summary>
    [Pure]
    public static class StringExtensions
    {
        /// <summary>
        /// Indicates whether a specified string is <c>null</c>, empty, or consists only of white-space characters.
        /// </summary>
        public static bool IsNullOrWhitespace(this string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                // True only when every character is white space; Any stops at the first other
                // character.
                return !value.Any(ch => !Char.IsWhiteSpace(ch));
            }
            return true;
        }

        public static bool IgnoreCaseEq(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static string[] SplitAndRemoveEmpty(this string source, params char[] splitchars)
        {
            // A null source gives an empty array instead of throwing.
            if (source == null)
                return new string[0];
            // Adjacent separators leave no empty entries: "a,,b" split on ',' gives two elements.
            return source.Split(splitchars, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Represents the parsing of a number from a string using the Invariant culture, generally serialized data.
        /// </summary>
        public static int ParseStorageString(this string value)
        {
            // Invariant culture keeps parsing independent of the machine's locale; malformed or
            // out-of-range input throws.
            return int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static double ParseDoubleStorageString(this string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
