/*
 * Static helpers for the UI process. They check whether the current Windows identity is in the
 * Administrators role and whether the process is 64-bit. They build the path to the UI
 * configuration file under the machine-wide application data folder, and the path to the console
 * executable next to the entry assembly. They also read the product version and fetch the
 * latest-version document from a list of mirrors, returning the first non-empty reply.
 */
using System;
using System.Security.Principal;
using System.IO;
using NetPerf.Common;
using System.Diagnostics;
using System.Reflection;

namespace Netperf_UI
{
    static class Utility
    {
        public static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static bool Is64Bit()
        {
            // A pointer is 8 bytes only in a 64-bit process, so this reports the process and not
            // the operating system: a 32-bit process on 64-bit Windows gets false.
            return IntPtr.Size == 8;
        }

        public static FilePath ApplicationConfigFilePath
        {
            get
            {
                string p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"NetPerf", @"UiConfiguration.xml");
                return FilePath.Parse(p);
            }
        }

        public static FilePath NetperfConsole
        {
            get
            {
                var e = NetPerf.Common.FilePath.TryParse(Assembly.GetEntryAssembly().Location);
                if (e)
                    return e.Data.ChangeFileNameWithoutExtension("netperf").ChangeExtension("exe");
                else
                    return null;
            }
        }

        public static string NetperfVersion()
        {
            // The version comes from the file version resource of the executing assembly, which is
            // this UI assembly and not necessarily the entry one.
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return version.ProductVersion;
        }

        public static string GetLatestVersionInfo()
        {
            string[] versionInfos = new string[] { @"http://storage-a.example/downloads/latestversion.xml", 
                                                   @"http://storage-b.example/downloads/latestversion.xml",
                                                    @"http://storage-c.example/downloads/latestversion.xml",
                                                   @"http://www.vendor.example/downloads/latestversion.xml"};

            // Addresses are tried in order. Any exception, such as a network failure, is swallowed
            // and the next one is tried, and an empty reply also moves on.
            foreach(var vi in versionInfos)
            {
                try
                {
                    using (var c = new System.Net.WebClient())
                    {
                        var v = c.DownloadString(vi);
                        if(!String.IsNullOrEmpty(v))
                        {
                            return v;
                        }
                    }
                }
                catch(Exception)
                {
                }
            }
            // Null means every address failed or returned nothing, so callers must handle it.
            return null;
        }
    }
}
