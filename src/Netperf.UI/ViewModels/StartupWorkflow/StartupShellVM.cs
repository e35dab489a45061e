using Caliburn.Micro;

namespace Netperf_UI.ViewModels.StartupWorkflow
{
    /// <summary>
    /// The window of the first-startup workflow; the <see cref="AppController" /> closes it when
    /// it receives the StartupWorkflowFinishedMsg.
    /// </summary>
    class StartupShellVM : Conductor<Screen>
    {
        public StartupShellVM()
        {
            // The title is fixed. Nothing in this class changes it.
            DisplayName = "Welcome to NetPerf";
        }
    }
}
