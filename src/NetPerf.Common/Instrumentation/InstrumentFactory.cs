/*
 * Keeps an in-memory catalogue of instrumented code as a tree: assemblies hold modules, modules
 * hold types and source files, types hold methods, events and properties, and methods hold points.
 * Callers register from the top down, because each Register method finds its parent by the id the
 * previous call returned and throws if that id is unknown. Every lookup scans the whole tree of
 * the assembly dictionary rather than indexing by id. The whole catalogue can be written to a
 * file, or a single assembly can be written to a string through a temporary factory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Linq;

namespace NetPerf.Common.Instrumentation
{
    /// <summary>
    /// Besides building the catalogue, the class exposes it through the assembly list, instance
    /// hash and messaging controller that the serializer is handed.
    /// </summary>
    public class InstrumentFactory : IInstrumentFactory, IInstrumentationData
    {
        /// <summary>
        /// Keyed by assembly identity with OrdinalIgnoreCase, so identities that differ only in
        /// letter case map to one entry.
        /// </summary>
        private readonly Dictionary<string, IAssemblyRecord> _assemblies;
        private string _instanceHash;
        private IMessagingController _messageController;

        /// <summary>
        /// Copies the current values into a new list on each read, so the returned collection does
        /// not show assemblies registered after the call.
        /// </summary>
        public ReadOnlyCollection<IAssemblyRecord> Assemblies
        {
            get
            {
                Contract.Ensures(Contract.Result<ReadOnlyCollection<IAssemblyRecord>>() != null);
                Contract.Ensures(Contract.Result<ReadOnlyCollection<IAssemblyRecord>>().Count >= 0);

                return _assemblies.Values.ToList().AsReadOnly();
            }
        }

        public string InstanceHash
        {
            get
            {
                Contract.Ensures(Contract.Result<string>() != null);

                return _instanceHash;
            }
            set
            {
                Contract.Ensures(value != null);

                // Null is rejected here, which keeps the getter's non-null guarantee after
                // construction.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _instanceHash = value;
            }
        }


        public IMessagingController MessageController
        {
            get
            {
                Contract.Ensures(Contract.Result<IMessagingController>() != null);

                return _messageController;
            }
            private set
            {
                _messageController = value;
            }
        }

        public InstrumentFactory()
        {
            Contract.Ensures(_assemblies != null);
            Contract.Ensures(MessageController != null);

            MessageController = new MessagingController();

            _assemblies = new Dictionary<string, IAssemblyRecord>(StringComparer.OrdinalIgnoreCase);


            // Two fresh GUIDs joined by "|" give each factory its own value, including the
            // temporary copy built in GetMetadataForAssembly.
            InstanceHash = Guid.NewGuid().ToString() + "|" + Guid.NewGuid().ToString();
        }

        #region IInstrumentFactory

        public int LookupSourceFile(int methodId, string uri)
        {
            Contract.Requires(methodId > 0);
            Contract.Requires(!String.IsNullOrEmpty(uri));


            // Single throws when no method, or more than one, has this id, so the method must
            // already be registered.
            var possibleIds = (from apair in _assemblies
                               from module in apair.Value.Modules
                               from t in module.Types
                               from m in t.Methods
                               where m.Id == methodId
                               select m).Single().SourceFileIds;

            // Only files whose ids were registered on the method are considered, and the uri is
            // compared with ==, which is ordinal and case-sensitive, unlike assembly keys.
            // SingleOrDefault throws if two such files match.
            var sourceFile = (from apair in _assemblies
                                 from m in apair.Value.Modules
                                 from file in m.SourceFiles
                                 where possibleIds.Contains(file.Id) && file.Signature == uri
                                 select file).SingleOrDefault();

            // -1 signals that no matching source file was found, since ids are positive.
            return sourceFile != null ? sourceFile.Id : -1;
        }

        public int RegisterAssembly(string assemblyIdentity, string preInstrumentedHash, HashAlgorithm preInstrumentedHashAlgorithm)
        {
            Contract.Requires(!String.IsNullOrEmpty(assemblyIdentity));
            Contract.Requires(!String.IsNullOrEmpty(preInstrumentedHash));
            Contract.Requires(preInstrumentedHashAlgorithm != null);
            Contract.Ensures(Contract.Result<int>() != 0);

            // Passes the identity key, a factory that builds a record with a new id from
            // UniqueIdGenerator, and a selector that turns the stored record into the returned id.
            return _assemblies.AtomicAdd(assemblyIdentity,
                                         () =>
                                         new AssemblyRecord(UniqueIdGenerator.NextId(typeof(AssemblyRecord)),
                                                            assemblyIdentity,
                                                            preInstrumentedHash,
                                                            preInstrumentedHashAlgorithm),
                                         record => record.Id);
        }

        public int RegisterModule(int assemblyId, string moduleName)
        {
            Contract.Requires(!(assemblyId == 0));
            Contract.Requires(!String.IsNullOrEmpty(moduleName));
            Contract.Ensures(Contract.Result<int>() > 0);


            // The assembly is matched by its record Id, not by the dictionary key, so this scans
            // every entry.
            var assemblyRecord = (from pair in _assemblies
                                  where pair.Value.Id == assemblyId
                                  select pair.Value).Single();

            // The id returned here is what RegisterType and RegisterSourceFile expect as moduleId.
            return assemblyRecord.AddModule(moduleName).Id;
        }

        public int RegisterType(int moduleId, string signature, string[] customAttributes = null, string[] genericArguments = null)
        {
            Contract.Requires(moduleId > 0);
            Contract.Requires(!String.IsNullOrEmpty(signature));
            Contract.Ensures(Contract.Result<int>() > 0);

            // Searches modules across all assemblies, so module ids are expected to be unique over
            // the whole factory.
            var moduleRecord = (from apair in _assemblies
                                from module in apair.Value.Modules
                            where module.Id == moduleId
                            select module).Single();

            return moduleRecord.AddType(signature, customAttributes, genericArguments).Id;
        }

        public int RegisterEvent(
            int typeId,
            string signature,
            int? addMethodId,
            int? removeMethodId,
            int? fireMethodId = null,
            int[] otherMethodIds = null,
            string[] customAttributes = null)
        {
            Contract.Requires(typeId > 0);
            Contract.Requires(!string.IsNullOrEmpty(signature));
            // The add and remove accessors must be given together, as both positive ids, or both
            // left null.
            Contract.Requires((addMethodId == null && removeMethodId == null) || (addMethodId > 0 && removeMethodId > 0));
            Contract.Ensures(Contract.Result<int>() > 0);


            var tRecord = (from apair in _assemblies
                                    from module in
                                        apair.Value.Modules
                                    from t in module.Types
                                    where t.Id == typeId
                                    select t).Single();

            return tRecord.AddEvent(signature, addMethodId, removeMethodId, fireMethodId, otherMethodIds, customAttributes).Id;
        }

        public int RegisterMethod(
            int typeId,
            string signature,
            byte[] rawMethodBytes = null,
            string[] customAttributes = null,
            int[] sourceFileIds = null,
            string[] genericArguments = null)
        {
            Contract.Requires(typeId > 0);
            Contract.Requires(!String.IsNullOrEmpty(signature));
            Contract.Ensures(Contract.Result<int>() > 0);

            var tRecord = (from apair in _assemblies
                                    from module in
                                        apair.Value.Modules
                                    from t in module.Types
                                    where t.Id == typeId
                                    select t).Single();

            // Every method is recorded with SHA512, even when no bytes were given.
            var hashAlgo = HashAlgorithm.SHA512;
            // Null or empty IL gives an empty hash string instead of a computed one. For example,
            // a method registered with rawMethodBytes of length 0 stores string.Empty.
            var methodHash = (rawMethodBytes == null || rawMethodBytes.Length < 1) ?
                string.Empty : hashAlgo.ComputeHash(rawMethodBytes);
                
            return tRecord.AddMethod(signature, methodHash, hashAlgo, customAttributes, sourceFileIds, genericArguments).Id;
        }


        public int RegisterPoint(int methodId, int? sourceFileId = null, int? startLine = null, int? startColumn = null, int? endLine = null, int? endColumn = null)
        {
            Contract.Requires(methodId > 0);
            Contract.Requires(sourceFileId == null || sourceFileId > 0);
            Contract.Requires(startLine == null || startLine >= 0);
            Contract.Requires(startColumn == null || startColumn >= 0);
            Contract.Requires(endLine == null || endLine >= 0);
            Contract.Requires(endColumn == null || endColumn >= 0);
            Contract.Ensures(Contract.Result<int>() > 0);


            // Points attach to a method, so RegisterMethod must come first for this method id.
            var mRecord = (from apair in _assemblies
                                from module in apair.Value.Modules
                                from t in module.Types
                                from m in t.Methods
                                where m.Id == methodId
                                select m).Single();

            return mRecord.AddPoint(sourceFileId, startLine, startColumn, endLine, endColumn).Id;
        }

        public int RegisterProperty(int typeId, string signature, int? getMethodId, int? setMethodId, int[] otherMethodIds = null, string[] customAttributes = null)
        {
            Contract.Requires(typeId > 0);
            Contract.Requires(!String.IsNullOrEmpty(signature));
            // At least one accessor must be a positive id. A getter alone or a setter alone is
            // enough.
            Contract.Requires((getMethodId.HasValue && getMethodId > 0) || (setMethodId.HasValue && setMethodId > 0));
            Contract.Ensures(Contract.Result<int>() > 0);

            var tRecord = (from apair in _assemblies
                                    from module in
                                        apair.Value.Modules
                                    from t in module.Types
                                    where t.Id == typeId
                                    select t).Single();

            return tRecord.AddProperty(signature, getMethodId, setMethodId, otherMethodIds, customAttributes).Id;
        }

        public int RegisterSourceFile(int moduleId, string uri, byte[] hash, string hashAlgorithm, string sourceLanguage)
        {
            Contract.Requires(moduleId > 0);
            Contract.Requires(!string.IsNullOrEmpty(uri));
            Contract.Ensures(Contract.Result<int>() > 0);

            var moduleRecord = (from apair in _assemblies
                                from module in apair.Value.Modules
                                where module.Id == moduleId
                                select module).Single();

            // The raw hash bytes are stored as a hex string. The algorithm name and language are
            // passed through unchanged.
            return moduleRecord.AddSourceFile(uri, Utility.ToHexString(hash), hashAlgorithm, sourceLanguage).Id;
        }
        #endregion



        public ErrorTuple Save(FilePath toFile)
        {
            Contract.Requires(toFile != null, "idMappingFile");
            Contract.Ensures(Contract.Result<ErrorTuple>() != null);

            // Serializes this entire factory, every assembly included.
            return InstrumentationDataSerializer.Write(toFile, this);
        }

        public string GetMetadataForAssembly(int assemblyId, out ErrorTuple error)
        {
            // A fresh factory is used so the serializer sees only one assembly. Its instance hash
            // and messaging controller are new, not those of this factory.
            var factoryCopy = new InstrumentFactory();

            var record = Assemblies.FirstOrDefault(item => item.Id == assemblyId);

            // The copy is keyed by the record's Signature and holds the same record object, not a
            // duplicate.
            factoryCopy._assemblies.Add(record.Signature, record);

            string xmlDataAsString = null;

            // Serializer problems come back through the out parameter, while the XML text is the
            // return value.
            error = InstrumentationDataSerializer.WriteAsString(out xmlDataAsString, factoryCopy);

            return xmlDataAsString;
        }
    }
}
