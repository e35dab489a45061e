/*
 * Turns profiler messages into single text lines and passes each line to a print callback supplied
 * by the caller. Method ids are turned into names through an InstrumentationPlanMapper, which is
 * built once from the instrumentation data in the constructor. Point ids are printed as raw
 * numbers. Most lines start with the timestamp in brackets. RegisterMetadata starts with the
 * assembly name instead. Arguments such as moduleId and ticksPerSecond never appear in the output.
 * The process id only appears in Stop.
 */
using System;
using System.Linq;
using NetPerf.Core.Interfaces;
using NetPerf.Common;
using NetPerf.Common.Instrumentation;

namespace NetPerf.Server
{
    internal class PrintStringMessageProcessor : IMessageProcessor
    {
        private readonly Action<string> _print;
        /// <summary>
        /// Translates method ids into printable names for the method entry and exit lines.
        /// </summary>
        private readonly InstrumentationPlanMapper _map;
        public PrintStringMessageProcessor(Action<string> printCallback, IInstrumentationData data)
        {
            if (printCallback == null) { throw new ArgumentNullException("printCallback"); }
            if (data == null) { throw new ArgumentNullException("data"); }
            _print = printCallback;
            _map = new InstrumentationPlanMapper(data);
        }

        public void OnNewProcess(int processId, long ticksPerSecond, long timestamp, string processName, string machineName)
        {
            _print("[" + timestamp + "] new process started: " + processName);
        }
        public void OnNewThread(int processId, long timestamp, int threadId, string threadName)
        {
            _print("[" + timestamp + "] new thread started: " + threadId.ToUserString());
        }
        public void OnNewAssembly(int processId, long timestamp, string assemblyIdentity)
        {
            _print("[" + timestamp + "] new assembly: " + assemblyIdentity);
        }
        public void RegisterMetadata(string assemblyName, string ilMetadata)
        {
            // The whole metadata string is printed inline, however long it is.
            _print("[" + assemblyName + "] new RegisterMetadata: " + ilMetadata);
        }

        public void OnMethodEntered(int processId, int moduleId, int threadId, long timestamp, int methodId)
        {
            _print("[" + timestamp + "] method entered: " + _map.GetMethodName(methodId));
        }
        public void OnGenericMethodEntered(int processId, int moduleId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes)
        {
            // A null type array prints as empty, and the separator is still added. For example,
            // classTypes {"Int32"} with methodTypes null prints "w/ closed types Int32, ".
            _print("[" + timestamp + "] method entered: " + _map.GetMethodName(methodId) + 
                   "  w/ closed types " + string.Join(", ", classTypes ?? new string[]{})+ ", " + string.Join(", ", methodTypes ?? new string[] { }));
        }
        public void OnMethodExited(int processId, int moduleId, int threadId, long timestamp, int methodId)
        {
            _print("[" + timestamp + "] method exited: " + _map.GetMethodName(methodId));
        }
        public void OnGenericMethodExited(int processId, int moduleId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes)
        {
            _print("[" + timestamp + "] method exited: " + _map.GetMethodName(methodId) + 
                   "  w/ closed types " + string.Join(", ", classTypes ?? new string[] { }) + ", " + string.Join(", ", methodTypes ?? new string[] { }));
        }

        public void OnPointHit(int processId, int moduleId, int threadId, long timestamp, int pointId)
        {
            // Point ids are not looked up through _map, so the raw number is printed.
            _print("[" + timestamp + "] point hit: " + pointId);
        }
        public void Stop(int processId, long timestamp)
        {
            _print("[" + timestamp + "] stop: " + processId);
        }
    }
}
