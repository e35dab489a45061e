/*
 * Holds the identity of one source file that belongs to a module, along with its hash, hash
 * algorithm and source language as plain strings. The constructor turns any null among those three
 * into an empty string, and that is what lets each getter promise a non-null result.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;

namespace NetPerf.Common.Instrumentation
{
    [DebuggerDisplay("{Signature}")]
    internal class SourceFileRecord : AChildRecord, ISourceFileRecord
    {
        #region Fields

        private readonly string _hash;
        private readonly string _hashAlgorithm;
        private readonly string _sourceLanguage;

        #endregion

        #region Properties

        #region ISourceFileRecord Members

        public string Hash
        {
            get
            {
                Contract.Ensures(Contract.Result<string>() != null);
                return _hash;
            }
        }

        public string HashAlgorithm
        {
            get
            {
                Contract.Ensures(Contract.Result<string>() != null);
                return _hashAlgorithm;
            }
        }

        public string SourceLanguage
        {
            get
            {
                Contract.Ensures(Contract.Result<string>() != null);
                return _sourceLanguage;
            }
        }

        #endregion

        #endregion

        #region Constructors

        public SourceFileRecord(int id, int moduleId, string uri, string hash, string hashAlgorithm, string sourceLanguage)
            : base(id, moduleId, uri)
        {
            Contract.Requires(id > 0);
            Contract.Requires(moduleId > 0);
            Contract.Requires(!String.IsNullOrEmpty(uri));

            // Falling back to an empty string here is what lets the Ensures check in each getter
            // hold when a caller passes null.
            _hash = hash ?? String.Empty;
            _hashAlgorithm = hashAlgorithm ?? String.Empty;
            _sourceLanguage = sourceLanguage ?? String.Empty;
        }

        #endregion
    }
}
