/*
 * Turns numeric ids into signatures by searching the instrumentation data given at construction on
 * each call.
 */
using System;
using System.Linq;
using NetPerf.Common.Instrumentation;

namespace NetPerf.Common
{
    public class InstrumentationPlanMapper
    {
        private IInstrumentationData _data;
        public InstrumentationPlanMapper(IInstrumentationData data)
        {
            _data = data;
        }
        public string GetAssemblyName(int assemblyId)
        {
            // When no assembly matches, the fallback text naming the id is returned instead of
            // null.
            return _data.Assemblies.Where(a => a.Id == assemblyId).Select(a => a.Signature)
                .DefaultIfEmpty("No assembly w/ id: " + assemblyId.ToUserString()).FirstOrDefault();
        }

        public string GetMethodName(int methodId)
        {
            // Walks every method of every type, module and assembly, and returns the first match's
            // signature.
            return _data.Assemblies.SelectMany(a => a.Modules).SelectMany(m => m.Types)
                .SelectMany(t => t.Methods).Where(m => m.Id == methodId).Select(m => m.Signature)
                .DefaultIfEmpty("No method w/ id: " + methodId.ToUserString()).FirstOrDefault();
        }
    }
}
