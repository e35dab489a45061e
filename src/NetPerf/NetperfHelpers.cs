using System.IO;

namespace NetPerf
{
	internal static class NetperfHelpers
	{
		/// <summary>
		/// Returns the folder that netperf runs from, which holds the assemblies and files it ships with.
		/// </summary>
		public static string NetperfFolder()
		{
			// Uses the folder of this assembly's file, not the current directory.
			return Path.GetDirectoryName(typeof(NetperfHelpers).Assembly.Location);
		}
	}
}
