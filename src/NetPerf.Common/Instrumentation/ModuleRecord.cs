/*
 * Holds one module of an assembly with its source files, keyed by URI, and its types, keyed by
 * signature. The Add methods create child records that carry this module's Id as parent. The Link
 * methods attach records that were built elsewhere and point back to it. Both routes fill the same
 * two dictionaries, which the properties copy out as new lists on each read.
 */
namespace NetPerf.Common.Instrumentation {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics.Contracts;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    

    [DebuggerDisplay("{Signature}")]
    internal class ModuleRecord : AChildRecord, IModuleRecord {
        /// <summary>
        /// Uses the case-insensitive comparer set in the constructor, so URIs that differ only in
        /// letter case share one key.
        /// </summary>
        private readonly Dictionary<string, ISourceFileRecord> _sourceFiles;

        /// <summary>
        /// Uses the default comparer, so type signatures are case-sensitive, unlike source file
        /// URIs.
        /// </summary>
        private readonly Dictionary<string, ITypeRecord> _types;

        public ReadOnlyCollection<ISourceFileRecord> SourceFiles {
            get {
                Contract.Ensures(Contract.Result<ReadOnlyCollection<ISourceFileRecord>>() != null);

                return _sourceFiles.Values.ToList().AsReadOnly();
            }
        }

        public ReadOnlyCollection<ITypeRecord> Types {
            get {
                Contract.Ensures(Contract.Result<ReadOnlyCollection<ITypeRecord>>() != null);

                return _types.Values.ToList().AsReadOnly();
            }
        }

        [ContractInvariantMethod]
        private void ObjectInvariant() {
            Contract.Invariant(_sourceFiles != null);
            Contract.Invariant(_types != null);
        }

        public ISourceFileRecord AddSourceFile(string uri, string hash, string hashAlgorithm, string sourceLanguage) {
            Contract.Requires(!String.IsNullOrEmpty(uri));
            Contract.Ensures(Contract.Result<ISourceFileRecord>() != null);

            // The id is drawn inside the factory, so NextId runs only when AtomicAdd invokes the
            // factory; MethodRecord.AddPoint instead draws its id before the call.
            return _sourceFiles.AtomicAdd(uri, () => new SourceFileRecord(UniqueIdGenerator.NextId(typeof(SourceFileRecord)), this.Id, uri, hash, hashAlgorithm, sourceLanguage), record => record);
        }

        public ITypeRecord AddType(string signature, string[] customAttributes = null, string[] genericArguments = null) {
            Contract.Requires(!string.IsNullOrEmpty(signature));
            Contract.Ensures(Contract.Result<ITypeRecord>() != null);

            return _types.AtomicAdd(signature, () => new TypeRecord(UniqueIdGenerator.NextId(typeof(TypeRecord)), this.Id, signature, customAttributes, genericArguments), record => record);
        }

        public void LinkSourceFiles(IEnumerable<ISourceFileRecord> sourceFiles) {
            // Signatures are matched with IgnoreCaseEq to agree with the case-insensitive
            // dictionary; a case-sensitive match here could treat two records as different even
            // though they share one key.
            _sourceFiles.AddUniqueChildRecords(sourceFiles, sf => sf.ParentId == Id, (left, right) => left.Signature.IgnoreCaseEq(right.Signature), sf => sf.Signature);
        }

        public void LinkTypes(IEnumerable<ITypeRecord> types) {
            // Signatures are compared with ==, in line with the case-sensitive default comparer of
            // _types.
            _types.AddUniqueChildRecords(types, type => type.ParentId == Id, (left, right) => left.Signature == right.Signature, type => type.Signature);
        }

        public ModuleRecord(int id, int assemblyId, string name)
            : base(id, assemblyId, name) {
            Contract.Requires(id > 0);
            Contract.Requires(assemblyId > 0);
            Contract.Requires(!String.IsNullOrEmpty(name));
            // With OrdinalIgnoreCase, for example, "Src/A.cs" and "src/a.cs" are the same key.
            this._sourceFiles = new Dictionary<string, ISourceFileRecord>(StringComparer.OrdinalIgnoreCase);
            this._types = new Dictionary<string, ITypeRecord>();
        }
    }
}
