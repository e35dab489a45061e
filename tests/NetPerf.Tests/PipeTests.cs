/*
 * Starts a named-pipe receiver in the test process and runs the PipeSender executable as a
 * separate sending process, then checks what reached a CoreMessageProcessor subclass. The recorder
 * logs process, thread, metadata and stop calls as text, while method and point events are read
 * from lists that the base processor fills. Each receiver is started before any sender runs and
 * stopped before the assertions. The process id returned by RunSender is the key for filtering
 * those events.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NetPerf.Core;
using Xunit;

namespace NetPerf.Tests
{
    public class PipeTests
    {
        /// <summary>
        /// Each override appends under a lock on the list, so calls arriving on more than one
        /// thread cannot corrupt it.
        /// </summary>
        private class RecordingProcessor : CoreMessageProcessor
        {
            public readonly List<string> Calls = new List<string>();

            public override void OnNewProcess(int processId, long ticksPerSecond, long timestamp, string processName, string machineName)
            {
                // Records whether the sender's tick rate equals this machine's
                // Stopwatch.Frequency, not the number itself.
                lock (Calls) Calls.Add(processId + " process " + (ticksPerSecond == Stopwatch.Frequency));
            }

            public override void OnNewThread(int processId, long timestamp, int threadId, string threadName)
            {
                lock (Calls) Calls.Add(processId + " thread " + threadId);
            }

            public override void RegisterMetadata(string assemblyName, string ilMetadata)
            {
                lock (Calls) Calls.Add("metadata " + assemblyName + " " + ilMetadata);
            }

            public override void Stop(int processId, long timestamp)
            {
                lock (Calls) Calls.Add(processId + " stop");
            }
        }

        [Fact]
        public void ReceiverReplaysEveryMessageOfTwoSendersInARow()
        {
            var processor = new RecordingProcessor();
            int first, second;
            using (var receiver = new NamedPipesIMessageProcessorReceiverV1(processor, CoreConstants.PIPE_NAME, 1024, 4096))
            {
                receiver.Start();
                // RunSender waits for exit, so the second sender starts only after the first has
                // finished.
                first = RunSender();
                second = RunSender();
                receiver.Stop();
            }

            foreach (var processId in new[] { first, second })
            {
                var methods = processor.MethodEvents.Where(m => m.ProcessId == processId).ToList();
                var threadId = methods.First().ThreadId;
                Assert.Equal(new[] { processId + " process True", "metadata PipeSender <metadata/>", processId + " thread " + threadId, processId + " stop" },
                             processor.Calls.Skip(processId == first ? 0 : 4).Take(4));
                // Nested order as Enter flag and method id: enter 1, enter 2, exit 2, exit 1.
                Assert.Equal(new[] { "True 1", "True 2", "False 2", "False 1" }, methods.Select(m => m.Enter + " " + m.MethodId));
                Assert.All(methods, m => Assert.Equal(7, m.ModuleId));
                Assert.All(methods, m => Assert.Equal(threadId, m.ThreadId));
                // Timestamps must already be ascending in the order the events arrived.
                Assert.Equal(methods.Select(m => m.TimeStamp).OrderBy(t => t), methods.Select(m => m.TimeStamp));
                // The second event carries class types and the third carries method types; the
                // first has none.
                Assert.Equal("System.Int32", methods[1].ClassTypes.Types);
                Assert.Equal("System.String", methods[2].MethodTypes.Types);
                Assert.Null(methods[0].ClassTypes);
                var point = processor.PointEvents.Single(p => p.ProcessId == processId);
                Assert.Equal(new[] { 7, 5, threadId }, new[] { point.ModuleId, point.PointId, point.ThreadId });
            }
            Assert.Equal(8, processor.Calls.Count);
        }

        [Fact]
        public void ThreadsThatStartMessagingTogetherShareOneService()
        {
            var processor = new RecordingProcessor();
            int processId;
            using (var receiver = new NamedPipesIMessageProcessorReceiverV1(processor, CoreConstants.PIPE_NAME, 1024, 4096))
            {
                receiver.Start();
                // The sender runs with the argument "64"; exactly one process-start call and 128
                // method events must then arrive for its id.
                processId = RunSender("64");
                receiver.Stop();
            }

            Assert.Single(processor.Calls, c => c == processId + " process True");
            Assert.Equal(128, processor.MethodEvents.Count(m => m.ProcessId == processId));
        }

        /// <summary>
        /// Returns the sender's process id, read inside the using block after the process has
        /// exited and before it is disposed.
        /// </summary>
        private static int RunSender(string arguments = "")
        {
            using (var sender = TestFiles.StartMono(Path.Combine(TestFiles.BinFolder, "PipeSender.exe"), arguments))
            {
                sender.WaitForExit();
                return sender.Id;
            }
        }

        [Fact]
        public void SenderWithoutReceiverReturnsPromptly()
        {
            var watch = Stopwatch.StartNew();
            // This test starts no receiver, so the sender has nothing to connect to; enter, exit
            // and stop together must still finish within 5 seconds.
            var service = new CoreClientMessageService(new NamedPipesIMessageProcessorSenderV1());
            service.EnterMethod(1, 2);
            service.ExitMethod(1, 2);
            service.Stop();

            Assert.True(watch.ElapsedMilliseconds < 5000, watch.ElapsedMilliseconds + " ms");
        }
    }
}
