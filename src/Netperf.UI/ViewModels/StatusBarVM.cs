using Caliburn.Micro;

namespace Netperf_UI.ViewModels
{
	/// <summary>
	/// The notification area of the shell (<see cref="ShellVM.NotificationArea" />). Nothing in the
	/// UI writes to it: notifications are shown by <see cref="IWindowManagerEx.ShowNotification" />.
	/// </summary>
	internal class StatusBarVM : PropertyChangedBase
	{
	}
}
