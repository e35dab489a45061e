/*
 * Turns numbers and booleans into text in two forms: a storage form fixed to the invariant
 * culture, so stored text reads the same on every machine, and a user form that follows the
 * current culture for display. Each numeric type gets one method of each form, while Boolean has
 * only a storage form.
 */
namespace System
{
    using System.Globalization;

    public static class NumericExtensions
    {
        public static string ToStorageString(this Int32 val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToUserString(this Int32 val)
        {
            return val.ToString(CultureInfo.CurrentCulture);
        }

        public static string ToStorageString(this Int64 val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToUserString(this Int64 val)
        {
            return val.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// For example, 1.5m gives "1.5" here, while ToUserString under a culture with a comma
        /// decimal separator gives "1,5".
        /// </summary>
        public static string ToStorageString(this Decimal val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToUserString(this Decimal val)
        {
            return val.ToString(CultureInfo.CurrentCulture);
        }

        public static string ToStorageString(this Single val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToUserString(this Single val)
        {
            return val.ToString(CultureInfo.CurrentCulture);
        }

        public static string ToStorageString(this Double val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToUserString(this Double val)
        {
            return val.ToString(CultureInfo.CurrentCulture);
        }

        public static string ToStorageString(this Boolean val)
        {
            // Boolean.ToString gives "True" or "False"; lowering it with the invariant culture
            // yields "true" or "false".
            return val.ToString().ToLowerInvariant();
        }
    }
}
