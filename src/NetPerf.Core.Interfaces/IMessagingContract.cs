/*
 * Defines the WCF service contract through which processes send their messages to the profiling
 * server. Every operation is one-way, so a caller neither waits for a reply nor learns of
 * server-side faults. WCF requires such operations to return void.
 */
using System.ServiceModel;

namespace NetPerf.Core.Interfaces
{
    /// <summary>
    /// The WCF contract on which the profiling server receives the messages of instrumented processes.
    /// </summary>
    [ServiceContract]
    public interface IMessagingContract
    {
        /// <summary>
        /// The parameter order differs from IMessageProcessor.OnNewProcess: the process and machine
        /// names come before ticksPerSecond and the timestamp.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetupNewProcess(int processId, string processName, string machineName, long ticksPerSecond, long timestamp);

        [OperationContract(IsOneWay = true)]
        void SetupNewThread(int processId, long timestamp, int threadID, string threadName);

        [OperationContract(IsOneWay = true)]
        void SetupNewAssembly(int processId, long timestamp, string assemblyIdentity);

        /// <summary>
        /// Unlike IMessageProcessor, the method and point operations carry no module id, only the
        /// process, thread, timestamp and method or point id.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RecordMethodEntrance(int processId, int threadId, long timestamp, int methodId);

        [OperationContract(IsOneWay = true)]
        void RecordGenericMethodEntrance(int processId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes);

        [OperationContract(IsOneWay = true)]
        void RecordMethodExit(int processId, int threadId, long timestamp, int methodId);

        [OperationContract(IsOneWay = true)]
        void RecordGenericMethodExit(int processId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes);

        [OperationContract(IsOneWay = true)]
        void RecordInstrumentationPoint(int processId, int threadid, long timestamp, int pointId);
    }
}
