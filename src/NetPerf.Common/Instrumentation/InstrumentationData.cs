/*
 * Holds instrumentation results: assembly records keyed by signature, ignoring case, plus an
 * instance hash. Callers add records through LinkAssemblies and read them back as a read-only
 * snapshot through Assemblies. Save persists the whole object by handing it to
 * InstrumentationDataSerializer. The constructor creates the dictionary and assigns a fresh hash,
 * so both are set before any other member runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace NetPerf.Common.Instrumentation
{
    #region InstrumentationData

    /// <summary>
    /// Instrumentation data
    /// </summary>
    internal class InstrumentationData : IInstrumentationData
    {
        #region Fields

        // Assembly records keyed by signature
        private readonly Dictionary<String, IAssemblyRecord> _assemblies;
        /// <summary>
        /// Set in the constructor through the setter, which rejects null, so the getter's non-null
        /// promise holds.
        /// </summary>
        private String _instanceHash;

        #endregion

        #region Properties

        /// <summary>
        /// Builds a new list from the dictionary values on every read, so callers get a snapshot
        /// that later LinkAssemblies calls do not alter.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<IAssemblyRecord> Assemblies
        {
            get
            {
                Contract.Ensures(Contract.Result<System.Collections.ObjectModel.ReadOnlyCollection<IAssemblyRecord>>() != null);
                Contract.Ensures(Contract.Result<System.Collections.ObjectModel.ReadOnlyCollection<IAssemblyRecord>>().Count >= 0);

                //---------------------------------------------------------------------
                // Invariants: 
                //---------------------------------------------------------------------
                return _assemblies.Values.ToList().AsReadOnly();
            }
        }

        public String InstanceHash
        {
            get
            {
                Contract.Ensures(Contract.Result<String>() != null);

                return _instanceHash;
            }
            set
            {
                Contract.Ensures(value != null);

                // This check rejects null at run time, keeping the getter's non-null result valid.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _instanceHash = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Passes an accept-all filter, a case-insensitive signature match and the signature as key
        /// to AddUniqueChildRecords; with the OrdinalIgnoreCase dictionary, signatures such as
        /// "Lib" and "LIB" map to the same key.
        /// </summary>
        public void LinkAssemblies(IList<IAssemblyRecord> assemblies)
        {
            //-------------------------------------------------------------------
            // Invariants: 
            //-------------------------------------------------------------------
            _assemblies.AddUniqueChildRecords(assemblies, a => true, (a, b) => a.Signature.IgnoreCaseEq(b.Signature), a => a.Signature);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public InstrumentationData()
        {
            Contract.Ensures(_assemblies != null);

            //-------------------------------------------------------------------
            // Invariants: 
            //-------------------------------------------------------------------
            _assemblies = new Dictionary<String, IAssemblyRecord>(StringComparer.OrdinalIgnoreCase);
            // Goes through the property so the null check runs; the value is two GUID strings
            // joined by a pipe, fresh for each instance.
            InstanceHash = Guid.NewGuid() + "|" + Guid.NewGuid();
        }

        #endregion

        #region Serialization

        #region Save

        /// <summary>
        /// Delegates to InstrumentationDataSerializer.Write with this object and returns its
        /// ErrorTuple unchanged.
        /// </summary>
        public ErrorTuple Save(FilePath idMappingFile)
        { 

            //---------------------------------------------------------------------
            // Invariants: 
            //---------------------------------------------------------------------
            Contract.Requires(idMappingFile != null);
            Contract.Ensures(Contract.Result<ErrorTuple>() != null);

            //---------------------------------------------------------------------
            // Invariants: 
            //---------------------------------------------------------------------
            return InstrumentationDataSerializer.Write(idMappingFile, this);
        }

        #endregion

        #endregion
    }
    #endregion
}
