using System;
using System.IO;
using NetPerf.Common;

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

        public static FilePath Touch(string dir, string name)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, string.Empty);
            return FilePath.Parse(path);
        }
    }
}
