using System;
using System.Globalization;
using System.Diagnostics;
using System.Diagnostics.Contracts;

namespace NetPerf
{
    /// <summary>
    /// A key argument is one that starts with the key prefix; any other argument is a plain value.
    /// </summary>
    [DebuggerDisplay("{IsKey}, {Value}")]
    class CommandLineArgument
    {
        public const string DefaultKeyPrefix = "/";

        public bool IsKey { get; private set; }

        public string Value { get; private set; }


        // "Key" arguments can be thought of as key-value pairs
        // BUT, there's a catch to coding it that way... the key and the value
        // are provided in through separate CommandLineParser iteration steps,
        // so the value retrieval is deferred, allowing us to get a call
        // at the top of the switch that says
        // switch (_args.Current.AsKeyValue()) { ... }
        public string AsKeyValue()
        {
            // Lowercased and trimmed only for matching, so "/Help" and "/help " hit the same case
            // label; Value itself keeps its original case and spacing.
            return Value.ToLowerInvariant().Trim();
        }

        /// <summary>
        /// Example with the default prefix: "/out" gives IsKey true and Value "out"; "app.dll"
        /// gives IsKey false and Value "app.dll".
        /// </summary>
        public CommandLineArgument(string argument, string keyPrefix = DefaultKeyPrefix)
        {
            if (argument.IsNullOrWhitespace())
            {
                throw new ArgumentOutOfRangeException("argument", "cannot be null or empty");
            }

            if (keyPrefix.IsNullOrWhitespace())
            {
                throw new ArgumentOutOfRangeException("keyPrefix", "cannot be null or empty");
            }

            // The comparison is case-sensitive and uses the current culture's rules. A lone "/" is
            // a key with an empty Value.
            IsKey = argument.StartsWith(keyPrefix, false, CultureInfo.CurrentCulture);
            Value = IsKey ? argument.Substring(keyPrefix.Length) : argument;
        }

        // These are some aids to make converting CommandLineArgument instances
        // to common types, mostly for convenience 
        public static implicit operator String(CommandLineArgument arg)
        {
            // Converting a null argument dereferences it and throws.
            return arg.Value;
        }

        public static explicit operator int(CommandLineArgument arg)
        {
            // Parsing follows the current culture, so the same text can parse differently on other
            // machines. Bad input throws FormatException, and too-large input throws
            // OverflowException.
            return int.Parse(arg.Value, CultureInfo.CurrentCulture);
        }

        public static explicit operator long(CommandLineArgument arg)
        {
            return long.Parse(arg.Value, CultureInfo.CurrentCulture);
        }

        public static explicit operator double(CommandLineArgument arg)
        {
            // With the current culture, a decimal separator such as "1,5" versus "1.5" depends on
            // the machine locale.
            return double.Parse(arg.Value, CultureInfo.CurrentCulture);
        }

        public static explicit operator decimal(CommandLineArgument arg)
        {
            return decimal.Parse(arg.Value, CultureInfo.CurrentCulture);
        }
    }
}
