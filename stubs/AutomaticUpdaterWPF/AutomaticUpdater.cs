// Stands in for wyDay's AutomaticUpdater WPF control (wyDay.Controls.AutomaticUpdater, assembly
// AutomaticUpdaterWPF), which Netperf.UI's Shell.xaml places in the main window and
// Netperf_UI.AutoUpdateAdaptor drives. Only the member the adaptor calls. The real control starts
// wyUpdate, the updater program installed beside the application; this stand-in has no updater
// to start, so it never begins a check and says so by returning false.
using System.Windows.Controls;

namespace wyDay.Controls
{
    /// <summary>
    /// The automatic-update control of the main window.
    /// </summary>
    public class AutomaticUpdater : Control
    {
        /// <summary>
        /// Asks for a check for updates now.
        /// </summary>
        /// <param name="recheck">Check again even if a check has already found an update.</param>
        /// <returns>Whether a check was begun: always false here, as there is no updater to run.</returns>
        public bool ForceCheckForUpdate(bool recheck)
        {
            return false;
        }
    }
}
