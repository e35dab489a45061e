/*
 * Holds one assembly's pre-instrumentation hash, its hash algorithm and its module records in a
 * dictionary. AddModule creates a module record on demand under the module name, while LinkModules
 * attaches records passed in. New module ids come from a random generator shared by all instances,
 * and every issued id is remembered so none repeats within the process.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;

namespace NetPerf.Common.Instrumentation
{
    [DebuggerDisplay("{Signature}")]
    internal class AssemblyRecord : ARecord, IAssemblyRecord
    {
        /// <summary>
        /// Shared by every instance and used only inside the lock in GetModuleId, since Random is
        /// not safe for concurrent calls.
        /// </summary>
        private static readonly Random Random = new Random(DateTime.Now.Millisecond);
        /// <summary>
        /// Every module id issued in the process; it only grows, and GetModuleId checks it to avoid
        /// repeats.
        /// </summary>
        private static readonly List<int> UsedRandom = new List<int>();
        private static object LockObject = new object();
        private readonly Dictionary<string, IModuleRecord> _modules;
        private string _preInstrumentedHash;
        private HashAlgorithm _preInstrumentedHashAlgorithm;

        public string PreInstrumentedHash
        {
            get
            {
                string result = _preInstrumentedHash;
                Contract.Ensures(!string.IsNullOrEmpty(result));
                return result;
            }
            set { _preInstrumentedHash = value; }
        }

        public HashAlgorithm PreInstrumentedHashAlgorithm
        {
            get
            {
                HashAlgorithm result = _preInstrumentedHashAlgorithm;
                Contract.Ensures(result != null);
                return result;
            }
            set { _preInstrumentedHashAlgorithm = value; }
        }

        public ReadOnlyCollection<IModuleRecord> Modules
        {
            get
            {
                // Copies the values into a new list, so callers get a snapshot that later
                // AddModule calls don't change.
                ReadOnlyCollection<IModuleRecord> result = _modules.Values.ToList().AsReadOnly();
                Contract.Ensures(result != null);
                Contract.Ensures(result.Count >= 0);
                return result;
            }
        }

        public IModuleRecord AddModule(string moduleName)
        {
            Contract.Requires(!String.IsNullOrEmpty(moduleName));
            // The factory draws a fresh id from GetModuleId and passes it, this record's Id and
            // the name to ModuleRecord.
            IModuleRecord result = _modules.AtomicAdd(moduleName, () => new ModuleRecord(GetModuleId(), Id, moduleName),
                                                      module => module);
            Contract.Ensures(result != null);
            return result;
        }

        public AssemblyRecord(int id, string identity, string preInstrumentedHash, HashAlgorithm preInstrumentedHashAlgorithm)
            : base(id, identity)
        {
            Contract.Requires(id != 0);
            Contract.Requires(!string.IsNullOrEmpty(identity));
            Contract.Requires(!string.IsNullOrEmpty(preInstrumentedHash));
            Contract.Requires(preInstrumentedHashAlgorithm != null);
            PreInstrumentedHash = preInstrumentedHash;
            PreInstrumentedHashAlgorithm = preInstrumentedHashAlgorithm;
            _modules = new Dictionary<string, IModuleRecord>();
            Contract.Ensures(_modules != null);
        }

        public void LinkModules(IEnumerable<IModuleRecord> modules)
        {
            // The lambdas select modules whose ParentId equals this record's Id, treat modules
            // with equal Signatures as the same module, and use Signature as the key.
            _modules.AddUniqueChildRecords(modules,
                                           module => module.ParentId == Id,
                                           (left, right) => left.Signature == right.Signature,
                                           module => module.Signature);
        }

        private static int GetModuleId()
        {
            int id = 0;
            lock (LockObject)
            {
                // Draws again until a value not yet in UsedRandom appears; holding the lock makes
                // the check and the add a single step across threads.
                do { id = Random.Next(); } while (UsedRandom.Contains(id));
                UsedRandom.Add(id);
            }
            return id;
        }
    }
}
