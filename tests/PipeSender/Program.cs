using NetPerf.Core;

namespace NetPerf.Tests
{
    /// <summary>
    /// Test helper: sends a fixed run of messages over the profiler's named pipe, as an instrumented program does.
    /// </summary>
    public static class PipeSender
    {
        public static void Main(string[] args)
        {
            var service = new CoreClientMessageService(new NamedPipesIMessageProcessorSenderV1());
            service.RegisterMetadata("PipeSender", "<metadata/>");
            service.EnterMethod(7, 1);
            service.EnterGenericMethod(7, 2, new[] { "System.Int32" }, new[] { "System.String" });
            service.InstrumentationPointHit(7, 5);
            service.ExitGenericMethod(7, 2, new[] { "System.Int32" }, new[] { "System.String" });
            service.ExitMethod(7, 1);
            service.Stop();
        }
    }
}
