using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace NetPerf.Core
{
    public static class VersionInformation
    {
        public static string GetFileVersion(this Assembly assembly)
        {
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
            return fileVersion.ProductVersion;
        }

        public static String Copyright(this Assembly assembly)
        {
            // The inherit flag is ignored for assemblies, so false changes nothing here.
            AssemblyCopyrightAttribute copyRightAttribute =
                assembly.GetCustomAttributes(typeof (AssemblyCopyrightAttribute), false).FirstOrDefault() as
                    AssemblyCopyrightAttribute;
            if (copyRightAttribute != null)
            {
                return copyRightAttribute.Copyright;
            }
            return String.Empty;
        }
    }


}
