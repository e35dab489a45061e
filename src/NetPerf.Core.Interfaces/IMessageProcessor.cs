/*
 * Receives the same kinds of event as IClientMessageService, but most carry a process id and
 * timestamp, and the method and point events add a thread id, so events from different processes
 * and threads can be told apart. Process and thread announcements arrive as their own calls.
 */
namespace NetPerf.Core.Interfaces
{
    /// <summary>
    /// Receives the messages that instrumented code sends while it runs.
    /// </summary>
    public interface IMessageProcessor
    {
        /// <summary>
        /// Along with its first timestamp, each process supplies its ticksPerSecond, the tick rate
        /// belonging to that process.
        /// </summary>
        void OnNewProcess(int processId, long ticksPerSecond, long timestamp, string processName, string machineName);

        void OnNewThread(int processId, long timestamp, int threadId, string threadName);

        void OnNewAssembly(int processId, long timestamp, string assemblyIdentity);

        void RegisterMetadata(string assemblyName, string ilMetadata);

        void OnMethodEntered(int processId, int moduleId, int threadId, long timestamp, int methodId);

        void OnGenericMethodEntered(int processId, int moduleId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes);

        void OnMethodExited(int processId, int moduleId, int threadId, long timestamp, int methodId);

        void OnGenericMethodExited(int processId, int moduleId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes);

        void OnPointHit(int processId, int moduleId, int threadId, long timestamp, int pointId);

        /// <summary>
        /// Stop identifies only the process and the time, not a thread.
        /// </summary>
        void Stop(int processId, long timestamp);
    }
}
