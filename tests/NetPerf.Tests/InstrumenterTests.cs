/*
 * Uses Mono.Cecil to read compiled modules and runs the console's IL validator and instrumenter on
 * them in the test process. One test validates a method of this class that rethrows from a catch
 * with a when filter. The other instruments a copied SampleApp with sequence points switched on,
 * then lists the calls inserted into its Square method.
 */
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using NetPerf.Common;
using NetPerf.Common.Instrumentation;
using Xunit;

namespace NetPerf.Tests
{
    /// <summary>
    /// The console's IL instrumenter and validator, called in process.
    /// </summary>
    public class InstrumenterTests
    {
        /// <summary>A factory whose controller asks for sequence point messages only.</summary>
        private class PointsOnlyFactory : InstrumentFactory, IInstrumentFactory, IMessagingController
        {
            /// <summary>
            /// Because the class lists IInstrumentFactory again, the interface property maps to
            /// this new member, so the instrumenter sees this object as its controller with the
            /// three flags below.
            /// </summary>
            public new IMessagingController MessageController { get { return this; } }
            public bool WantsMethodEnterMessages { get { return false; } }
            public bool WantsMethodExitMessages { get { return false; } }
            public bool WantsSeqPointEndMessages { get { return true; } }
        }

        /// <summary>
        /// Compiled into the test assembly only to be read back as IL; the filter and the bare
        /// throw are the case under test.
        /// </summary>
        private static int RethrowFromFilteredHandler(int value)
        {
            try
            {
                return 10 / value;
            }
            catch (DivideByZeroException e) when (e.Message.Length > 0)
            {
                throw;
            }
        }

        [Fact]
        public void RethrowInAFilteredHandlerIsValid()
        {
            // Reads the test assembly from its location on disk, so the method is checked in its
            // compiled IL form.
            var module = ModuleDefinition.ReadModule(typeof(InstrumenterTests).Assembly.Location);
            var method = module.GetType(typeof(InstrumenterTests).FullName).Methods.Single(m => m.Name == nameof(RethrowFromFilteredHandler));

            var result = ILValidator.VerifyMethod(method);

            Assert.Empty(result.ErrorMessages);
        }

        [Fact]
        public void ControllerWantingOnlyPointsGetsPointCallsWithoutEnterOrExit()
        {
            var dir = TestFiles.NewFolder();
            TestFiles.CopyFromBin(dir, new[] { "SampleApp.exe", "SampleApp.pdb" });
            // This is a static switch; the finally block turns it back off even if instrumenting
            // throws, so later tests do not see it left on.
            ILInstrumenter.InstrumentSequencePoints = true;
            try
            {
                ILInstrumenter.InstrumentAssembly(FilePath.Parse(Path.Combine(dir, "SampleApp.exe")), FilePath.Parse(Path.Combine(dir, "SampleApp.pdb")), null, new PointsOnlyFactory());
            }
            finally
            {
                ILInstrumenter.InstrumentSequencePoints = false;
            }

            var square = ModuleDefinition.ReadModule(Path.Combine(dir, "SampleApp.exe")).GetType("Sample.Program").Methods.Single(m => m.Name == "Square");
            // Only plain call instructions are collected, by the name of the method they target.
            var called = square.Body.Instructions.Where(i => i.OpCode == OpCodes.Call).Select(i => ((MethodReference)i.Operand).Name).ToList();
            Assert.Contains("InstrumentationPointHit", called);
            Assert.DoesNotContain("EnterMethod", called);
            Assert.DoesNotContain("ExitMethod", called);
        }
    }
}
