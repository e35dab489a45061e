/*
 * The root of the record tree: an assembly with its pre-instrumented hash and algorithm, and the
 * modules added or linked under it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NetPerf.Common.Instrumentation
{
    public interface IAssemblyRecord : IRecord
    {
        string PreInstrumentedHash { get; }

        HashAlgorithm PreInstrumentedHashAlgorithm { get; }

        ReadOnlyCollection<IModuleRecord> Modules { get; }

        IModuleRecord AddModule(string moduleName);

        void LinkModules(IEnumerable<IModuleRecord> modules);
    }
}
