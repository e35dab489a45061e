using System.Threading;
using NetPerf.Client;
using NetPerf.Core;

namespace NetPerf.Tests
{
    /// <summary>
    /// Test helper: sends a fixed run of messages over the profiler's named pipe, as an instrumented program does;
    /// given a number, that many threads make their first calls through <see cref="Messaging"/> at once.
    /// </summary>
    public static class PipeSender
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                var threads = new Thread[int.Parse(args[0])];
                // The barrier makes all threads do their first Messaging call at the same moment.
                var barrier = new Barrier(threads.Length);
                for (int i = 0; i < threads.Length; i++)
                {
                    // Copied per iteration so that each thread gets its own id rather than the
                    // shared loop variable.
                    int methodId = i + 1;
                    threads[i] = new Thread(() => { barrier.SignalAndWait(); Messaging.EnterMethod(7, methodId); Messaging.ExitMethod(7, methodId); });
                    threads[i].Start();
                }
                foreach (var thread in threads)
                    thread.Join();
                return;
            }
            // Without an argument, sends one metadata block, a nested generic call with a point
            // hit, then Stop.
            var service = new CoreClientMessageService(new NamedPipesIMessageProcessorSenderV1());
            service.RegisterMetadata("PipeSender", "<metadata/>");
            service.EnterMethod(7, 1);
            // The exit carries the same type lists as the entry.
            service.EnterGenericMethod(7, 2, new[] { "System.Int32" }, new[] { "System.String" });
            service.InstrumentationPointHit(7, 5);
            service.ExitGenericMethod(7, 2, new[] { "System.Int32" }, new[] { "System.String" });
            service.ExitMethod(7, 1);
            service.Stop();
        }
    }
}
