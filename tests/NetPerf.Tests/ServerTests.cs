/*
 * Tests the server in two ways. In process, it feeds IMessagingContract calls to a MessageReciever
 * that wraps a PrintStringMessageProcessor, then checks the printed lines. Out of process, it
 * starts NetPerf.Server.exe with a saved data file and talks to it over standard input and output.
 * SavedData builds the smallest factory content with one method, saves it, and returns that
 * method's id for name lookups.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NetPerf.Common;
using NetPerf.Common.Instrumentation;
using NetPerf.Core.Interfaces;
using NetPerf.Server;
using Xunit;

namespace NetPerf.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// The Register calls are nested so that each returns the id the next one needs; the method
        /// id goes out for the test to send.
        /// </summary>
        private static FilePath SavedData(out int methodId)
        {
            var factory = new InstrumentFactory();
            var moduleId = factory.RegisterModule(factory.RegisterAssembly("Sample", "AB", HashAlgorithm.SHA512), "Sample.exe");
            methodId = factory.RegisterMethod(factory.RegisterType(moduleId, "Sample.Program"), "System.Void Sample.Program::Run()");
            var file = FilePath.Parse(Path.Combine(TestFiles.NewFolder(), "saved.xml"));
            factory.Save(file);
            return file;
        }

        [Fact]
        public void ContractCallsArePrintedWithMethodNamesFromTheData()
        {
            int methodId;
            var data = InstrumentationDataSerializer.Read(SavedData(out methodId)).Data;
            var lines = new List<string>();
            // The callback locks the list and the test polls its count below, since lines may
            // arrive on another thread.
            IMessagingContract receiver = new MessageReciever(new PrintStringMessageProcessor(line => { lock (lines) lines.Add(line); }, data));

            receiver.SetupNewProcess(5, "sample", "host", 1000, 1);
            receiver.RecordMethodEntrance(5, 1, 2, methodId);
            // Id 999 was never registered, so its line names the missing id and lists the closed
            // type followed by a comma and a space.
            receiver.RecordGenericMethodExit(5, 1, 3, 999, new[] { "System.Int32" }, null);
            // Messages are handled in the order they came.
            for (int timestamp = 4; timestamp < 200; timestamp++)
                receiver.RecordMethodExit(5, 1, timestamp, methodId);

            var watch = Stopwatch.StartNew();
            // Waits for 199 lines, one per call with timestamps 1 to 199, and gives up after 10
            // seconds; a shortfall then fails on indexing or equality.
            while (lines.Count < 199 && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(10);
            Assert.Equal("[1] new process started: sample", lines[0]);
            Assert.Equal("[2] method entered: System.Void Sample.Program::Run()", lines[1]);
            Assert.Equal("[3] method exited: No method w/ id: 999  w/ closed types System.Int32, ", lines[2]);
            for (int timestamp = 4; timestamp < 200; timestamp++)
                Assert.Equal("[" + timestamp + "] method exited: System.Void Sample.Program::Run()", lines[timestamp - 1]);
        }

        [Fact]
        public void ServerStartsOnSavedDataStopsOnEnterAndRefusesAMissingFile()
        {
            int methodId;
            var server = Path.Combine(TestFiles.BinFolder, "NetPerf.Server.exe");
            // The path is quoted so that a folder name with spaces still reaches the server as one
            // argument.
            using (var running = TestFiles.StartMono(server, "\"" + SavedData(out methodId) + "\""))
            {
                Assert.Equal("NetPerf server is running. Press Enter to stop.", running.StandardOutput.ReadLine());
                // An empty line is the Enter the server waits for before it stops.
                running.StandardInput.WriteLine();
                Assert.True(running.WaitForExit(10000));
                Assert.Equal(0, running.ExitCode);
            }
            // The server gets a fresh folder and a file name the test never creates, so it must
            // print the read error and exit with code 1.
            using (var refused = TestFiles.StartMono(server, "none.xml", TestFiles.NewFolder()))
            {
                Assert.Contains("Unable to read the instrumentation data", refused.StandardOutput.ReadToEnd());
                refused.WaitForExit();
                Assert.Equal(1, refused.ExitCode);
            }
        }
    }
}
