using System;
using System.Collections.ObjectModel;

namespace NetPerf.Common.Instrumentation
{
    /// <summary>
    /// The assemblies, modules, types and methods that an instrumentation registered.
    /// </summary>
    public interface IInstrumentationData
    {
        ReadOnlyCollection<IAssemblyRecord> Assemblies { get; }

        String InstanceHash { get; }

        /// <summary>
        /// Failure is reported in the returned ErrorTuple.
        /// </summary>
        ErrorTuple Save(FilePath toFile);
    }
}
