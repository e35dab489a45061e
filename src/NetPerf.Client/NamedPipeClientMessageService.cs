/*
 * Forwards profiling events from instrumented code in this process to a perf server over a WCF
 * named pipe. The static constructor creates the channel and sends a hello message with the
 * process ID, name, machine and stopwatch frequency. Only if that call succeeds is the service
 * marked connected and any queued messages replayed. Each event method first registers the calling
 * assembly and the current thread with the server, once each. It then either sends its record with
 * a fresh stopwatch timestamp or, before initialization finishes, queues a closure holding the
 * captured timestamp. A CommunicationException marks the service disconnected, and after that
 * every call does nothing.
 */
using NetPerf.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;

namespace NetPerf.Client
{
    public class NamedPipeClientMessageService : IClientMessageService
    {
        /// <summary>
        /// Read once in the static constructor so every message carries the same process ID.
        /// </summary>
        static readonly int ProcessID;

        /// <summary>
        /// Assigned only when the hello message succeeds, so it stays null whenever IsConnected was
        /// never set.
        /// </summary>
        static readonly IMessagingContract _pipe;

        /// <summary>
        /// Set true only in the static constructor; any CommunicationException sets it false and
        /// nothing in this class sets it back, so one failed call silences all later events.
        /// </summary>
        static bool IsConnected { get; set; }

        /// <summary>
        /// Set true at the end of the static constructor whether or not the connection worked;
        /// while false, events are queued instead of sent.
        /// </summary>
        static bool IsInitialized { get; set; }

        /// <summary>
        /// Thread IDs and assembly full names already announced, so each is sent once; both lists
        /// are searched linearly.
        /// </summary>
        static readonly List<int> _knownThreadIDs;

        static readonly List<string> _knownAssemblies;

        /// <summary>
        /// Deferred sends, replayed in insertion order by SendQueuedMessages; not readonly because
        /// that method swaps in a new list.
        /// </summary>
        static List<Action<IMessagingContract>> _queuedMessages;

        static NamedPipeClientMessageService()
        {
            Process curProc = Process.GetCurrentProcess();
            ProcessID = curProc.Id;

            _knownThreadIDs = new List<int>();
            _knownAssemblies = new List<string>();
            _queuedMessages  = new List<Action<IMessagingContract>>();

            // Creating the channel does not need the server; the hello call inside
            // ConnectToNetPerfServer is what reaches it.
            IMessagingContract pipe = InitializeClientPipe();

            if (ConnectToNetPerfServer(pipe, curProc))
            {
                _pipe = pipe;
                IsConnected = true;

                SendQueuedMessages();
            }

            // Set even when the connection failed, so from here on the gate in each method reduces
            // to IsConnected and nothing more is queued.
            IsInitialized = true;
        }

        public void RegisterMetadata(string assemblyName, string ilMetadata)
        {
        }

        public void EnterMethod(int moduleId, int methodId)
        {
            // The calling assembly is the instrumented code that invoked this method; assembly and
            // thread setup run first so their setup messages precede this record.
            SetupCurrentAssembly(Assembly.GetCallingAssembly());
            // Returns -1 only when disconnected or when its own send failed; in both cases
            // IsConnected is false and the gate below skips the send.
            int threadId = SetupCurrentThread();

            // True while initializing, which queues, or when connected afterwards, which sends;
            // false only after a failed connection or a communication error.
            if (IsConnected || !IsInitialized)
            {
                if (IsInitialized)
                {
                    try
                    {
                        _pipe.RecordMethodEntrance(ProcessID, threadId,
                            Stopwatch.GetTimestamp(), methodId);
                    }
                    catch (CommunicationException)
                    {
                        // Swallowed so the instrumented code keeps running; later events are
                        // dropped.
                        IsConnected = false;
                    }
                }
                else
                {
                    // Copied into locals so the queued closure replays the process ID and the
                    // event's own time rather than the time of replay.
                    int procId = ProcessID;
                    long time = Stopwatch.GetTimestamp();

                    _queuedMessages.Add((IMessagingContract pipe) =>
                        pipe.RecordMethodEntrance(procId, threadId, time, methodId));
                }
            }
        }

        /// <summary>
        /// Same flow as EnterMethod, also passing the class and method type argument names; when
        /// queued, the closure holds references to these arrays, not copies.
        /// </summary>
        public void EnterGenericMethod(int moduleId, int methodId, string[] classTypes, string[] methodTypes)
        {
            SetupCurrentAssembly(Assembly.GetCallingAssembly());
            int threadId = SetupCurrentThread();

            if (IsConnected || !IsInitialized)
            {
                if (IsInitialized)
                {
                    try
                    {
                        _pipe.RecordGenericMethodEntrance(ProcessID, threadId,
                            Stopwatch.GetTimestamp(), methodId, classTypes, methodTypes);
                    }
                    catch (CommunicationException)
                    {
                        IsConnected = false;
                    }
                }
                else
                {
                    int procId = ProcessID;
                    long time = Stopwatch.GetTimestamp();

                    _queuedMessages.Add((IMessagingContract pipe) =>
                        pipe.RecordGenericMethodEntrance(procId, threadId, time, methodId, classTypes, methodTypes));
                }
            }
        }

        /// <summary>
        /// Same send-or-queue flow as EnterMethod, recording an exit.
        /// </summary>
        public void ExitMethod(int moduleId, int methodId)
        {
            SetupCurrentAssembly(Assembly.GetCallingAssembly());
            int threadId = SetupCurrentThread();

            if (IsConnected || !IsInitialized)
            {
                if (IsInitialized)
                {
                    try
                    {
                        _pipe.RecordMethodExit(ProcessID, threadId,
                            Stopwatch.GetTimestamp(), methodId);
                    }
                    catch (CommunicationException)
                    {
                        IsConnected = false;
                    }
                }
                else
                {
                    int procId = ProcessID;
                    long time = Stopwatch.GetTimestamp();

                    _queuedMessages.Add((IMessagingContract pipe) =>
                        pipe.RecordMethodExit(procId, threadId, time, methodId));
                }
            }
        }

        /// <summary>
        /// Same flow as EnterGenericMethod, recording an exit.
        /// </summary>
        public void ExitGenericMethod(int moduleId, int methodId, string[] classTypes, string[] methodTypes)
        {
            SetupCurrentAssembly(Assembly.GetCallingAssembly());
            int threadId = SetupCurrentThread();

            if (IsConnected || !IsInitialized)
            {
                if (IsInitialized)
                {
                    try
                    {
                        _pipe.RecordGenericMethodExit(ProcessID, threadId,
                            Stopwatch.GetTimestamp(), methodId, classTypes, methodTypes);
                    }
                    catch (CommunicationException)
                    {
                        IsConnected = false;
                    }
                }
                else
                {
                    int procId = ProcessID;
                    long time = Stopwatch.GetTimestamp();

                    _queuedMessages.Add((IMessagingContract pipe) =>
                        pipe.RecordGenericMethodExit(procId, threadId, time, methodId, classTypes, methodTypes));
                }
            }
        }

        /// <summary>
        /// Same send-or-queue flow as EnterMethod, sending the point ID.
        /// </summary>
        public void InstrumentationPointHit(int moduleId, int pointId)
        {
            SetupCurrentAssembly(Assembly.GetCallingAssembly());
            int threadId = SetupCurrentThread();

            if (IsConnected || !IsInitialized)
            {
                if (IsInitialized)
                {
                    try
                    {
                        _pipe.RecordInstrumentationPoint(ProcessID, threadId,
                            Stopwatch.GetTimestamp(), pointId);
                    }
                    catch (CommunicationException)
                    {
                        IsConnected = false;
                    }
                }
                else
                {
                    int procId = ProcessID;
                    long time = Stopwatch.GetTimestamp();

                    _queuedMessages.Add((IMessagingContract pipe) =>
                        pipe.RecordInstrumentationPoint(procId, threadId, time, pointId));
                }
            }
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Stopwatch.Frequency is ticks per second, which is needed to turn the raw GetTimestamp
        /// values in every message into time. Returns false only when no endpoint is listening; any
        /// other exception escapes into the static constructor.
        /// </summary>
        private static bool ConnectToNetPerfServer(IMessagingContract pipe, Process curProc)
        {
            try
            {
                var procName = curProc.ProcessName;
                var machineName = curProc.MachineName;

                // the server pipe is up and running, send the hello message
                pipe.SetupNewProcess(ProcessID, procName, machineName, 
                    Stopwatch.Frequency, Stopwatch.GetTimestamp());

                return true;
            }
            catch (EndpointNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a WCF channel over a named-pipe binding to the fixed local URI; the factory
        /// itself is not kept.
        /// </summary>
        private static IMessagingContract InitializeClientPipe()
        {
            var binding = new NetNamedPipeBinding();
            var address = new EndpointAddress(Constants.NamedPipeServerUri);

            var factory = new ChannelFactory<IMessagingContract>(binding, address);

            return factory.CreateChannel();
        }

        private static void SendQueuedMessages()
        {
            if (_queuedMessages != null && _queuedMessages.Count > 0)
            {
                // The list is replaced before replay so the unsent tail can be appended to a fresh
                // queue.
                var queue = _queuedMessages;
                _queuedMessages = new List<Action<IMessagingContract>>();

                // Declared outside the loop so its value after a break marks the first unsent
                // message. With 5 queued and the third throwing, i is 2 and messages 3 to 5, the
                // failed one included, are re-queued.
                int i;

                // if service is cancelled in middle, 
                //  leave others in queue
                for (i = 0; i < queue.Count; i++)
                {
                    var message = queue[i];

                    try
                    {
                        // Messages go out in the order they were queued, so setup messages reach
                        // the server before the events that follow them.
                        message.Invoke(_pipe);
                    }
                    catch (CommunicationException)
                    {
                        // stop sending, the rest stays queued
                        IsConnected = false;
                        break;
                    }
                }

                // if failure and not all sent
                if (i < queue.Count)
                    _queuedMessages.AddRange(queue.Skip(i));
            }
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so this method and
        /// SetupCurrentAssembly share one lock and two threads cannot register at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static int SetupCurrentThread()
        {
            if (IsConnected || !IsInitialized)
            {
                int threadID = Thread.CurrentThread.ManagedThreadId;

                // A known thread returns at once without sending anything.
                if (_knownThreadIDs.Any(id => id == threadID))
                    return threadID;

                try
                {
                    var threadName = Thread.CurrentThread.Name;

                    if (IsInitialized)
                        _pipe.SetupNewThread(ProcessID, Stopwatch.GetTimestamp(),
                            threadID, threadName);
                    else
                    {
                        int procId = ProcessID;
                        var time = Stopwatch.GetTimestamp();

                        _queuedMessages.Add((IMessagingContract pipe) =>
                            pipe.SetupNewThread(procId, time, threadID, threadName));
                    }

                    // Recorded only after the send or queue succeeded, so a thread whose setup
                    // failed is not marked known.
                    _knownThreadIDs.Add(threadID);

                    return threadID;
                }
                catch (CommunicationException)
                {
                    IsConnected = false;
                }
            }

            // Reached when disconnected or after a failed setup send.
            return -1;
        }

        /// <summary>
        /// Same pattern as SetupCurrentThread, keyed by the assembly's full name.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void SetupCurrentAssembly(Assembly current)
        {
            if (IsConnected || !IsInitialized)
            {
                var assemName = current.FullName;

                if (_knownAssemblies.Any(an => an == assemName))
                    return;

                try
                {
                    if (IsInitialized)
                        _pipe.SetupNewAssembly(ProcessID, Stopwatch.GetTimestamp(),
                            assemName);
                    else
                    {
                        int procId = ProcessID;
                        var time = Stopwatch.GetTimestamp();

                        _queuedMessages.Add((IMessagingContract pipe) =>
                            pipe.SetupNewAssembly(procId, time, assemName));
                    }

                    // Recorded only after the send or queue succeeded; a failure leaves the name
                    // unknown and sets IsConnected false.
                    _knownAssemblies.Add(assemName);
                }
                catch (CommunicationException)
                {
                    IsConnected = false;
                }
            }
        }
    }
}
