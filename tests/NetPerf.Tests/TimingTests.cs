/*
 * Tests that a message processor turns method entry and exit events into per-method timings and an
 * XML report. Recording registers one assembly, module, type and three methods with an
 * InstrumentFactory, gives the factory's metadata to a NamedPipeMessageProcessor and announces
 * process 9. Each test then feeds timed events per thread, and TimingVisitorBase reads the times
 * back from the processor. A method's time is its call's span minus its children's, and times of
 * the same method add up across threads.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NetPerf.Common;
using NetPerf.Common.Instrumentation;
using NetPerf.Core;
using Xunit;

namespace NetPerf.Tests
{
    public class TimingTests
    {
        /// <summary>A processor that knows process 9 and the methods A, B and C&lt;T&gt; of Sample.Program.</summary>
        private static NamedPipeMessageProcessor Recording(out int moduleId, out int a, out int b, out int c)
        {
            var factory = new InstrumentFactory();
            var assemblyId = factory.RegisterAssembly("Sample", "AB", HashAlgorithm.SHA512);
            moduleId = factory.RegisterModule(assemblyId, "Sample.exe");
            var typeId = factory.RegisterType(moduleId, "Sample.Program");
            a = factory.RegisterMethod(typeId, "System.Void Sample.Program::A()");
            b = factory.RegisterMethod(typeId, "System.Void Sample.Program::B()");
            c = factory.RegisterMethod(typeId, "T Sample.Program::C<T>()");
            ErrorTuple error;
            var processor = new NamedPipeMessageProcessor();
            // The metadata registered here is where the report gets the module, type and signature
            // names checked below.
            processor.RegisterMetadata("Sample", factory.GetMetadataForAssembly(assemblyId, out error));
            // The 1000 here comes back as the report's ticksPerSecond attribute, and 9 is the
            // process id every event in the tests uses.
            processor.OnNewProcess(9, 1000, 0, "sample", "host");
            return processor;
        }

        [Fact]
        public void NestedCallsGiveMethodAndChildTimesThatTheExtractReportNames()
        {
            int moduleId, a, b, c;
            var processor = Recording(out moduleId, out a, out b, out c);

            // A runs from 0 to 100 and calls B (10 to 30) and C (40 to 45); D on another thread runs alone.
            processor.OnMethodEntered(9, moduleId, 1, 0, a);
            processor.OnMethodEntered(9, moduleId, 1, 10, b);
            processor.OnMethodEntered(9, moduleId, 2, 12, b);
            processor.OnMethodExited(9, moduleId, 1, 30, b);
            processor.OnGenericMethodEntered(9, moduleId, 1, 40, c, null, new[] { "System.Int32" });
            processor.OnGenericMethodExited(9, moduleId, 1, 45, c, null, new[] { "System.Int32" });
            processor.OnMethodExited(9, moduleId, 2, 14, b);
            processor.OnMethodExited(9, moduleId, 1, 100, a);
            var timing = new TimingVisitorBase(processor, processor).GetTimingData();

            Assert.Equal(100, timing.TotalExecutionTimeTaken);
            var times = timing.TimingElements.ToDictionary(t => t.MethodId, t => new[] { t.MethodTime, t.ChildTime });
            // A spans 100 ticks, and B's 20 (10 to 30) and C's 5 (40 to 45) on thread 1 are its
            // child time, so A keeps 100 - 25 = 75. B adds 20 on thread 1 and 2 (12 to 14) on
            // thread 2, giving 22.
            Assert.Equal(new long[] { 75, 25 }, times[a]);
            Assert.Equal(new long[] { 22, 0 }, times[b]);
            Assert.Equal(new long[] { 5, 0 }, times[c]);
            Assert.Equal(77, timing.TotalMethodTime);

            var stream = new MemoryStream();
            timing.ToXmlReport(processor, stream);
            stream.Position = 0;
            var report = XDocument.Load(stream).Root;
            // The cast reads methodId as an int, so the report's element can be matched against
            // the id RegisterMethod returned.
            var methodA = report.Elements("method").Single(m => (int)m.Attribute("methodId") == a);

            Assert.Equal("100", (string)report.Attribute("totalExecutionTime"));
            Assert.Equal("1000", (string)report.Element("process").Attribute("ticksPerSecond"));
            Assert.Equal(new[] { "Sample.exe", "Sample.Program", "System.Void Sample.Program::A()", "75", "25" },
                         new[] { "module", "type", "signature", "methodTime", "childTime" }.Select(name => (string)methodA.Attribute(name)));
            Assert.Equal(3, report.Elements("method").Count());
        }

        [Fact]
        public void ExitsWithoutTheirEntryOrLostOnTheWayKeepTheTreeOfEachThread()
        {
            int moduleId, a, b, c;
            var processor = Recording(out moduleId, out a, out b, out c);

            // Thread 1 starts with the exit of a B entered before the recording; A (10 to 40) calls a B whose exit
            // is lost; a last A never returns. B on thread 2 runs alone from 50 to 60.
            processor.OnMethodExited(9, moduleId, 1, 0, b);
            processor.OnMethodEntered(9, moduleId, 1, 10, a);
            processor.OnMethodEntered(9, moduleId, 1, 20, b);
            processor.OnMethodExited(9, moduleId, 1, 40, a);
            processor.OnMethodEntered(9, moduleId, 1, 45, a);
            processor.OnMethodEntered(9, moduleId, 2, 50, b);
            processor.OnMethodExited(9, moduleId, 2, 60, b);
            var timing = new TimingVisitorBase(processor, processor).GetTimingData();

            // A call without an exit counts 1 tick.
            var times = timing.TimingElements.ToDictionary(t => t.MethodId, t => new[] { t.MethodTime, t.ChildTime });
            // A's first call spans 30 ticks, and its B child whose exit never came is charged 1
            // tick, leaving 29 own ticks. The last A has no exit and adds 1 more, giving 30. B
            // gets that 1 plus 10 on thread 2, and the exit at 0 without an entry adds nothing.
            Assert.Equal(new long[] { 30, 1 }, times[a]);
            Assert.Equal(new long[] { 11, 0 }, times[b]);
        }
    }
}
