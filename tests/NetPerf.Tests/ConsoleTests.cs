/*
 * Runs netperf.exe end to end through TestFiles on fresh folders and checks its console messages,
 * the files it writes and the behaviour of the programs it changes. Most tests copy SampleApp into
 * a new folder and instrument it there. RunSample then copies in the client assemblies and runs
 * the program, so the instrumented build can be compared with the expected output. The remaining
 * tests cover help and argument errors, missing symbols, exclusions, strong-name keyfiles, saved
 * source points, config-driven runs with both reports, and pausing on error.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NetPerf.Common;
using NetPerf.Common.Configuration;
using Xunit;

namespace NetPerf.Tests
{
    /// <summary>
    /// Runs bin/netperf.exe under Mono on copies of bin/SampleApp.exe, as a user does.
    /// </summary>
    public class ConsoleTests
    {
        /// <summary>
        /// Copied next to an instrumented program before it runs, both by RunSample and by the
        /// strong-name test.
        /// </summary>
        private static readonly string[] ClientAssemblies = { "NetPerf.Client.dll", "Netperf.Core.dll", "Netperf.Core.Interfaces.dll", "NetPerf.Common.dll" };

        /// <summary>
        /// Leaving out the pdb lets a test reach the missing-symbols refusal.
        /// </summary>
        private static string SampleFolder(bool withSymbols = true)
        {
            var dir = TestFiles.NewFolder();
            TestFiles.CopyFromBin(dir, withSymbols ? new[] { "SampleApp.exe", "SampleApp.pdb" } : new[] { "SampleApp.exe" });
            return dir;
        }

        /// <summary>
        /// Returns the trimmed console output joined to the exit code: output "a" and exit code 9
        /// give "a, exit 9", so one string equality checks both.
        /// </summary>
        private static string RunSample(string dir)
        {
            TestFiles.CopyFromBin(dir, ClientAssemblies);
            using (var sample = TestFiles.StartMono(Path.Combine(dir, "SampleApp.exe"), string.Empty, dir))
            {
                // A program that the instrumentation made loop fails the test instead of stopping it.
                if (!sample.WaitForExit(60000))
                    sample.Kill();
                // This second wait ensures that ExitCode can be read even after Kill.
                sample.WaitForExit();
                return sample.StandardOutput.ReadToEnd().Trim() + ", exit " + sample.ExitCode;
            }
        }

        [Fact]
        public void HelpPrintsBasicTopicAndUnknownTopicHelp()
        {
            var dir = TestFiles.NewFolder();

            // Each help form gets its own run in the same empty folder; an unknown topic gives a
            // message, not silence.
            Assert.Contains("basic commands:", TestFiles.Netperf(dir, "help"));
            Assert.Contains("netperf instrument ASSEMBLIES [backupdir DIRECTORY]", TestFiles.Netperf(dir, "help instrument"));
            Assert.Contains("Unrecognized help topic 'bogus'", TestFiles.Netperf(dir, "help bogus"));
        }

        [Fact]
        public void BadCommandLinesGetAMessage()
        {
            var dir = TestFiles.NewFolder();

            // Each malformed command line must produce its own specific message; the exit code is
            // not checked here.
            Assert.Contains("Unrecognized argument 'frobnicate'", TestFiles.Netperf(dir, "frobnicate"));
            Assert.Contains("The 'instrument' command needs at least one assembly.", TestFiles.Netperf(dir, "instrument backupdir b"));
            Assert.Contains("'backupdir' needs a value.", TestFiles.Netperf(dir, "instrument a.dll backupdir"));
            Assert.Contains("'exclude' must follow the 'instrument' or 'restore' command.", TestFiles.Netperf(dir, "exclude a*"));
            Assert.Contains("No other command may be given with 'useconfig'.", TestFiles.Netperf(dir, "useconfig a.npconfig instrument a.dll"));
            Assert.Contains("Unable to read the configuration file", TestFiles.Netperf(dir, "useconfig none.npconfig"));
        }

        /// <summary>
        /// Covers the full cycle: instrument with symbols, run, instrument again, then restore and
        /// compare the bytes.
        /// </summary>
        [Fact]
        public void InstrumentedProgramRunsAndRestoreBringsTheOriginalBack()
        {
            var dir = SampleFolder();
            var original = File.ReadAllBytes(Path.Combine(dir, "SampleApp.exe"));

            var output = TestFiles.Netperf(dir, "instrument SampleApp.exe");

            Assert.Contains("Assembly 'SampleApp.exe' has been instrumented.", output);
            // By default the backup goes to a backup folder beside the assembly, and the pdb is
            // backed up along with the exe.
            Assert.True(File.Exists(Path.Combine(dir, "backup", "SampleApp.exe")));
            Assert.True(File.Exists(Path.Combine(dir, "backup", "SampleApp.pdb")));
            Assert.Contains("Sample.Program::Square", File.ReadAllText(Path.Combine(dir, "saved.xml")));
            // xUnit compares the two byte arrays by content, so the file must really have been
            // rewritten.
            Assert.NotEqual(original, File.ReadAllBytes(Path.Combine(dir, "SampleApp.exe")));
            Assert.Equal("sum 14, netperf x2, exit 9", RunSample(dir));
            // A second instrument on the same file must be detected and reported instead of
            // instrumenting twice.
            Assert.Contains("Assembly 'SampleApp.exe' was instrumented in a prior execution.", TestFiles.Netperf(dir, "instrument SampleApp.exe"));

            Assert.Contains("Assembly 'SampleApp.exe' has been restored", TestFiles.Netperf(dir, "restore SampleApp.exe"));
            // Restore must bring back the exact original bytes.
            Assert.Equal(original, File.ReadAllBytes(Path.Combine(dir, "SampleApp.exe")));
        }

        [Fact]
        public void InstrumentRefusesMissingAssembliesMissingSymbolsAndExclusions()
        {
            var dir = SampleFolder(withSymbols: false);
            var original = File.ReadAllBytes(Path.Combine(dir, "SampleApp.exe"));

            // The message shows the name resolved against the working folder, so the expected text
            // is built with the same Path.Combine.
            Assert.Contains("Unable to find assembly '" + Path.Combine(dir, "None.dll") + "'", TestFiles.Netperf(dir, "instrument None.dll"));
            Assert.Contains("The assembly will not be instrumented. To instrument assemblies w/o a symbol file", TestFiles.Netperf(dir, "instrument SampleApp.exe"));
            // The lower-case pattern sample* must still exclude SampleApp.exe, which leaves
            // nothing to instrument.
            Assert.Contains("No assemblies were instrumented.", TestFiles.Netperf(dir, "instrument SampleApp.exe withoutsymbols exclude sample*"));
            // None of the three refused runs may have touched the file.
            Assert.Equal(original, File.ReadAllBytes(Path.Combine(dir, "SampleApp.exe")));

            // withoutsymbols lets the pdb-less copy be instrumented, and the program must still
            // give the same output.
            Assert.Contains("Assembly 'SampleApp.exe' has been instrumented.", TestFiles.Netperf(dir, "instrument SampleApp.exe withoutsymbols"));
            Assert.Equal("sum 14, netperf x2, exit 9", RunSample(dir));
        }

        [Fact]
        public void StrongNamedAssemblyNeedsAValidKeyfileAndStillRunsWhenResigned()
        {
            var dir = TestFiles.NewFolder();
            // Twice(21) prints 42, which the resigned program must still print after
            // instrumentation.
            File.WriteAllText(Path.Combine(dir, "Signed.cs"), "class Signed { static void Main() { System.Console.WriteLine(Twice(21)); } static int Twice(int x) { return x * 2; } }");
            File.WriteAllText(Path.Combine(dir, "bad.snk"), "not a key");
            // sn and mcs must be on the PATH; Tool fails the test if either exits with a non-zero
            // code.
            Tool(dir, "sn", "-k key.snk");
            Tool(dir, "mcs", "-keyfile:key.snk -out:Signed.exe Signed.cs");

            Assert.Contains("Assembly 'Signed.exe' is strong-name signed, but no strong-name keyfile", TestFiles.Netperf(dir, "instrument Signed.exe withoutsymbols"));
            Assert.Contains("The provided strong-name keyfile is not valid.", TestFiles.Netperf(dir, "instrument Signed.exe withoutsymbols keyfile bad.snk"));
            Assert.Contains("Assembly 'Signed.exe' has been instrumented.", TestFiles.Netperf(dir, "instrument Signed.exe withoutsymbols keyfile key.snk"));

            // The client assemblies are only needed to run the program, so they are copied after
            // instrumenting.
            TestFiles.CopyFromBin(dir, ClientAssemblies);
            Assert.Equal("42", TestFiles.RunMono(Path.Combine(dir, "Signed.exe"), string.Empty, dir).Trim());
            // sn -v checks that the rewritten file carries a valid signature made with key.snk.
            Assert.Contains("is strongnamed", Tool(dir, "sn", "-v Signed.exe"));
        }

        /// <summary>
        /// Runs an external tool in the given folder and returns its standard output. The output is
        /// read to the end before waiting, so a full pipe cannot block the tool, and a non-zero
        /// exit fails the test with the command and its output.
        /// </summary>
        private static string Tool(string dir, string tool, string arguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo(tool, arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, tool + " " + arguments + ": " + output);
                return output;
            }
        }

        [Fact]
        public void PointsAreSavedWithTheirSourceLines()
        {
            var dir = SampleFolder();
            // The uninstrumented output is the baseline, and the instrumented run at the end must
            // match it.
            var original = RunSample(dir);

            TestFiles.Netperf(dir, "instrument SampleApp.exe points");

            var saved = XDocument.Load(Path.Combine(dir, "saved.xml"));
            var source = saved.Descendants("sourceFile").Single();
            var mainLine = Array.FindIndex(File.ReadAllLines((string)source.Attribute("uri")), line => line.Contains("int total = Sum(3);")) + 1;
            var main = saved.Descendants("method").Single(m => ((string)m.Attribute("signature")).Contains("Program::Main"));
            var point = main.Descendants("point").First();
            // The first point of Main must refer to the one source file by its id and start on the
            // line that calls Sum(3).
            Assert.Equal((string)source.Attribute("id"), (string)point.Attribute("sourceFileId"));
            Assert.Equal(mainLine, (int)point.Attribute("startLine"));
            Assert.Equal(original, RunSample(dir));
        }

        [Fact]
        public void UseconfigRunsTheProgramAndWritesBothReports()
        {
            var dir = SampleFolder();
            var settings = InstrumentationSettingsParser.DefaultSettings;
            settings.ApplicationToRun = FilePath.Parse("SampleApp.exe");
            settings.AssembliesToInstrument.Add(FilePath.Parse("SampleApp.exe"));
            settings.SummaryReport = new ReportSetting { IsActive = true, OutputFile = FilePath.Parse("summary.html") };
            settings.ExtractReport = new ReportSetting { IsActive = true, OutputFile = FilePath.Parse("extract.xml") };
            InstrumentationSettingsParser.Write(FilePath.Parse(Path.Combine(dir, "run.npconfig")), settings);

            // netperf runs from another new folder, and basedir points it at the sample folder,
            // which the relative paths in the config need to resolve.
            var output = TestFiles.Netperf(TestFiles.NewFolder(), "useconfig \"" + Path.Combine(dir, "run.npconfig") + "\" basedir \"" + dir + "\"");

            Assert.Contains("sum 14, netperf x2", output);
            // Keys are the text after the last colon, so "Sample.Program::Square(System.Int32)"
            // becomes "Square(System.Int32)"; ToDictionary throws if two methods share that text.
            var methods = XDocument.Load(Path.Combine(dir, "extract.xml")).Root.Elements("method")
                .ToDictionary(m => ((string)m.Attribute("signature")).Split(':').Last(), m => new { Method = (long)m.Attribute("methodTime"), Child = (long)m.Attribute("childTime") });
            Assert.Contains("Describe(TCount)", methods.Keys);
            // Square must have no child time, all of Sum's child time must be Square's own time,
            // and Main's child time must exceed Sum's total.
            Assert.Equal(0, methods["Square(System.Int32)"].Child);
            Assert.Equal(methods["Square(System.Int32)"].Method, methods["Sum(System.Int32)"].Child);
            Assert.True(methods["Main(System.String[])"].Child > methods["Sum(System.Int32)"].Method + methods["Sum(System.Int32)"].Child);
            Assert.Contains("Sample.Program::Square(System.Int32)</td>", File.ReadAllText(Path.Combine(dir, "summary.html")));
        }

        [Fact]
        public void PauseOnErrorWaitsForEnter()
        {
            using (var netperf = TestFiles.StartMono(Path.Combine(TestFiles.BinFolder, "netperf.exe"), "instrument None.dll pauseonerror", TestFiles.NewFolder()))
            {
                // With pauseonerror, the failing instrument must still be running after 3 seconds,
                // waiting for input; one newline must then let it exit within 10.
                Assert.False(netperf.WaitForExit(3000));
                netperf.StandardInput.WriteLine();
                Assert.True(netperf.WaitForExit(10000));
                Assert.Contains("press return when complete", netperf.StandardOutput.ReadToEnd());
            }
        }
    }
}
