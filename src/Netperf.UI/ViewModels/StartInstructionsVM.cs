namespace Netperf_UI.ViewModels
{
	/// <summary>
	/// What the shell shows when no profiling settings are open: how to start.
	/// </summary>
	internal class StartInstructionsVM : NPScreen
	{
		public StartInstructionsVM()
		{
			// This is the name shown whenever the shell falls back to this screen.
			DisplayName = "Getting Started";
		}
	}
}
