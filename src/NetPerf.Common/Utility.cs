namespace NetPerf.Common
{
    using NetPerf.Common.Instrumentation;

    public static class Utility
    {
        /// <summary>
        /// Returns the hexadecimal string representation of a byte array, or an empty string for none.
        /// </summary>
        public static string ToHexString(byte[] bytes)
        {
            // HashAlgorithm binds to NetPerf.Common.Instrumentation through the using above, not
            // to the cryptography class.
            return HashAlgorithm.ToHexString(bytes);
        }
    }
}
