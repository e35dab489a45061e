using Caliburn.Micro;

namespace Netperf_UI.ViewModels
{
	/// <summary>
	/// The base of the screens the shell shows as its active item (<see cref="ShellVM" /> is a
	/// Conductor of them): the profiling settings and the start instructions.
	/// </summary>
	public abstract class NPScreen : Screen
	{
	}
}
