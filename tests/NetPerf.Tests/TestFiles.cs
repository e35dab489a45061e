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
        /// <summary>
        /// A unique folder under the temp path on each call, so tests never share files. Nothing
        /// removes it.
        /// </summary>
        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "netperf-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The folder that the solution builds into.</summary>
        public static readonly string BinFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Starts a program under Mono in the given folder, its input and output redirected.
        /// </summary>
        public static Process StartMono(string program, string arguments, string folder = null)
        {
            // Only the program path is quoted. Callers must quote their own arguments.
            var start = new ProcessStartInfo("mono", "\"" + program + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = folder ?? BinFolder
            };
            return Process.Start(start);
        }

        /// <summary>
        /// Runs a program under Mono until it exits and returns what it printed.
        /// </summary>
        public static string RunMono(string program, string arguments, string folder = null)
        {
            using (var process = StartMono(program, arguments, folder))
            {
                // Output is read fully before waiting, so the child cannot block on a full output
                // pipe while this side waits for it to exit.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Runs bin/netperf.exe in the given folder and returns what it printed.
        /// </summary>
        public static string Netperf(string folder, string arguments)
        {
            return RunMono(Path.Combine(BinFolder, "netperf.exe"), arguments, folder);
        }

        /// <summary>
        /// Copies files of the bin folder into the given folder.
        /// </summary>
        public static void CopyFromBin(string folder, params string[] names)
        {
            foreach (var name in names)
                File.Copy(Path.Combine(BinFolder, name), Path.Combine(folder, name), true);
        }

        public static FilePath Touch(string dir, string name)
        {
            var path = Path.Combine(dir, name);
            // An empty file is enough for existence checks.
            File.WriteAllText(path, string.Empty);
            return FilePath.Parse(path);
        }
    }
}
