using Caliburn.Micro;

namespace Netperf_UI.ViewModels
{
	/// <summary>
	/// The About dialog: its title names NetPerf and its version.
	/// </summary>
	internal class AboutVM : Screen
	{
		public AboutVM()
		{
			// The version is the ProductVersion of this assembly's file.
			DisplayName = "About NetPerf v" + Utility.NetperfVersion();
		}
	}
}
