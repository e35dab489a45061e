namespace NetPerf
{
	/// <summary>
	/// Asks the console to wait for Enter before it ends when an error occurred.
	/// </summary>
	internal class PauseOnErrorCommand
	{
	}
}
