using System;
using System.Diagnostics;
using System.IO;
using NetPerf.Common;
using Xunit;

// The end-to-end tests share the profiler's one pipe name.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetPerf.Tests
{
    /// <summary>
    /// Scratch folders and files for the tests.
    /// </summary>
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "netperf-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The folder that the solution builds into.</summary>
        public static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Runs a program of the bin folder under Mono until it exits.
        /// </summary>
        public static Process RunMono(string program, string arguments = "")
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(BinFolder, program) + "\" " + arguments)
            {
                UseShellExecute = false
            };
            var process = Process.Start(start);
            process.WaitForExit();
            return process;
        }

        public static FilePath Touch(string dir, string name)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, string.Empty);
            return FilePath.Parse(path);
        }
    }
}
