using NetPerf.Common;

namespace NetPerf
{
	/// <summary>
	/// Runs the program that uses the instrumented assemblies.
	/// </summary>
	internal class RunExternalProcessCommand
	{
		public FilePath ApplicationToRun { get; set; }

		public string ApplicationParameters { get; set; }

		/// <summary>
		/// Gets or sets the working folder of the program; when null, the program's own folder is used.
		/// </summary>
		public string ApplicationBasePath { get; set; }

		/// <summary>
		/// Returns the folder that holds the program.
		/// </summary>
		public string GetExecutingFolder()
		{
			// Needs ApplicationToRun to be set; returns the folder part of that path.
			return ApplicationToRun.ParentDirectory;
		}
	}
}
