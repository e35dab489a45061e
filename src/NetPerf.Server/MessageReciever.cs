/*
 * Receives profiling calls through a WCF contract and passes each one on to an IMessageProcessor
 * without making the caller wait for it. Each contract method captures its arguments in a closure
 * and hands it to Dispatch. Dispatch queues the closure and schedules one thread-pool work item.
 * That work item runs the oldest queued closure while holding a lock on the queue. One instance
 * serves every call, so all callers share the same queue.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading;
using NetPerf.Core.Interfaces;

namespace NetPerf.Server
{
    /// <summary>
    /// Single instance mode is required because ProfilingServer hands the service host an
    /// already-built object.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class MessageReciever : IMessagingContract
    {
        private readonly IMessageProcessor _processor;
        /// <summary>
        /// Pending processor calls in arrival order; each entry has exactly one matching
        /// thread-pool work item.
        /// </summary>
        private readonly ConcurrentQueue<Action> _messages = new ConcurrentQueue<Action>();
        public MessageReciever(IMessageProcessor callback)
        {
            if (callback == null){throw new ArgumentNullException("callback");}
            _processor = callback;
        }

        public void SetupNewProcess(int processId, string processName, string machineName, long ticksPerSecond, long timestamp)
        {
            Dispatch(() => _processor.OnNewProcess(processId, ticksPerSecond, timestamp, processName, machineName));
        }
        public void SetupNewThread(int processId, long timestamp, int threadID, string threadName)
        {
            Dispatch(() => _processor.OnNewThread(processId, timestamp, threadID, threadName));
        }
        public void SetupNewAssembly(int processId, long timestamp, string assemblyIdentity)
        {
            Dispatch(() => _processor.OnNewAssembly(processId, timestamp, assemblyIdentity));
        }

        public void RecordMethodEntrance(int processId, int threadId, long timestamp, int methodId)
        {
            // The contract carries no module id, so the processor always receives 0 for it.
            Dispatch(() => _processor.OnMethodEntered(processId, 0, threadId, timestamp, methodId));
        }
        public void RecordGenericMethodEntrance(int processId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes)
        {
            Dispatch(() => _processor.OnGenericMethodEntered(processId, 0, threadId, timestamp, methodId, classTypes, methodTypes));
        }

        public void RecordMethodExit(int processId, int threadId, long timestamp, int methodId)
        {
            Dispatch(() => _processor.OnMethodExited(processId, 0, threadId, timestamp, methodId));
        }
        public void RecordGenericMethodExit(int processId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes)
        {
            Dispatch(() => _processor.OnGenericMethodExited(processId, 0, threadId, timestamp, methodId, classTypes, methodTypes));
        }

        public void RecordInstrumentationPoint(int processId, int threadid, long timestamp, int pointId)
        {
            Dispatch(() => _processor.OnPointHit(processId, 0, threadid, timestamp, pointId));
        }

        /// <summary>
        /// Queues the message and hands it to the thread pool; the messages reach the processor one at a time,
        /// in the order they came.
        /// </summary>
        private void Dispatch(Action message)
        {
            _messages.Enqueue(message);
            ThreadPool.QueueUserWorkItem(ThreadPoolExecute);
        }

        /// <summary>
        /// A work item does not necessarily run the closure its own Dispatch queued; it runs
        /// whichever one is oldest at that moment.
        /// </summary>
        private void ThreadPoolExecute(object notUsed)
        {
            // Without this lock, two pool threads could call into the processor at the same time,
            // or in a different order than the messages were dequeued.
            lock (_messages)
            {
                Action message;
                _messages.TryDequeue(out message);
                message();
            }
        }
    }
}
