using System.Diagnostics.Contracts;
using System.IO;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace NetPerf.Common.Instrumentation
{
    /// <summary>
    /// Simple wrapper to return strings instead of byte[] for hashes.
    /// </summary>
    public abstract class HashAlgorithm
    {
        protected HashAlgorithm() { }
        
        /// <summary>
        /// Used when not encrypting data to perform "no-op" encryption.
        /// </summary>
        public static readonly HashAlgorithm None = new NullAlgorithm();

        /// <summary>
        /// Computes SHA-512 hashes.
        /// </summary>
        public static readonly HashAlgorithm SHA512 = new SHA512Algorithm();

        /// <summary>
        /// Computes the hash of on data in a stream.
        /// </summary>
        /// <param name="stream">The stream containing the data.</param>
        /// <returns>A string representing the hash.</returns>
        public abstract string ComputeHash(Stream stream);

        /// <summary>
        /// Computes the hash of the data in a byte array.
        /// </summary>
        /// <param name="bytes">The bytes containing the data.</param>
        /// <returns>A string representing the hash.</returns>
        public abstract string ComputeHash(byte[] bytes);

        /// <summary>
        /// Retrieves a hash algorithm based upon the <see cref="ToString" /> value.
        /// <para>If name does not have a corresponding hash algorithm name, None is returned.</para>
        /// </summary>
        /// <param name="hashAlgorithmName">Name of the retrieve hash algorithm.</param>
        /// <returns>A hash algorithm matching <paramref name="hashAlgorithmName"/> or None if there was no match.</returns>
        public static HashAlgorithm FromString(string hashAlgorithmName)
        {
            HashAlgorithm algorithm;
            // Exact, case-sensitive match on "SHA512". Null, unknown names and None's own name all
            // yield None.
            if (SHA512.ToString() == hashAlgorithmName)
            {
                algorithm = SHA512;
            }
            else
            {
                algorithm = None;
            }
            Contract.Ensures(Contract.Result<HashAlgorithm>() != null);
            return algorithm;
        }

        /// <summary>
        /// Returns the hexadecimal string representation of a byte array.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns>The string representation.</returns>
        protected internal static string ToHexString(byte[] bytes)
        {
            string hash;
            // Null and empty input both give an empty string rather than throwing.
            if (bytes == null || bytes.Length == 0)
            {
                hash = String.Empty;
            }
            else
            {
                // X2 writes two uppercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0AFF".
                hash = bytes.Aggregate(new StringBuilder(), (sb, b) => sb.AppendFormat("{0:X2}", b)).ToString();
            }
            Contract.Ensures(Contract.Result<string>() != null);
            // The output is twice as long as the input, so a 64-byte SHA-512 digest gives 128
            // characters.
            Contract.Ensures(Contract.Result<string>().Length == (bytes == null ? 0 : bytes.Length << 1));
            return hash;
        }

        private class SHA512Algorithm : HashAlgorithm
        {
            public override string ComputeHash(Stream stream)
            {
                // Reading Length needs a seekable stream. Hashing reads from the current position
                // to the end.
                Contract.Requires(stream != null && stream.Length > 0);

                byte[] bytes;
                // Each call creates a new hasher and disposes it right away, so no instance is
                // shared between calls or threads.
                using (System.Security.Cryptography.SHA512 algorithm = System.Security.Cryptography.SHA512.Create())
                {
                    bytes = algorithm.ComputeHash(stream);
                }
                string hash = HashAlgorithm.ToHexString(bytes);

                Contract.Ensures(hash.Length == 128);
                Contract.Ensures(Contract.Result<string>() != null);
                return hash;
            }
            public override string ComputeHash(byte[] bytes)
            {
                Contract.Requires(bytes != null && bytes.Length > 0);

                byte[] hashBytes;
                using (System.Security.Cryptography.SHA512 algorithm = System.Security.Cryptography.SHA512.Create())
                {
                    hashBytes = algorithm.ComputeHash(bytes);
                }
                string hash = HashAlgorithm.ToHexString(hashBytes);

                Contract.Ensures(hash.Length == 128);
                Contract.Ensures(Contract.Result<string>() != null);
                return hash;
            }
            public override string ToString()
            {
                string name = "SHA512";
                Contract.Ensures(Contract.Result<string>() != null);
                return name;
            }
        }

        /// <summary>
        /// Hashes nothing. The input is checked but never read, the stream position is left
        /// unchanged, and the result is always empty.
        /// </summary>
        private class NullAlgorithm : HashAlgorithm
        {
            public override string ComputeHash(Stream stream)
            {
                Contract.Requires(stream != null && stream.Length > 0);

                string hash = String.Empty;
                Contract.Ensures(Contract.Result<string>() != null);
                return hash;
            }
            public override string ComputeHash(byte[] bytes)
            {
                Contract.Requires(bytes != null && bytes.Length > 0);

                string hash = String.Empty;
                Contract.Ensures(Contract.Result<string>() != null);
                return hash;
            }
        }
    }
}
