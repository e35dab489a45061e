/*
 * Defines what timing code can look up from recorded instrumentation: a map keyed by string and
 * then int, the known instances, per-method mappings, and the process and thread lists.
 */
using System.Collections.Generic;
using NetPerf.Core.Interfaces;

namespace NetPerf.Core
{
    public interface IInstrumentationDataMapAndInstances
    {
        Dictionary<string, Dictionary<int, InstrumentationMethodData>> DataMap();
        Dictionary<string, InstrumentationData> KnownInstances();

        /// <summary>
        /// TimingVisitorBase checks the result of this lookup for null before reading its Module,
        /// Type and Method.
        /// </summary>
        InstrumentationMethodDataMapping InstrumentDataForMethod(int moduleId, int methodId);
        List<TimingProcess> ProcessList();
        List<TimingThread> ThreadList();
    }
}
