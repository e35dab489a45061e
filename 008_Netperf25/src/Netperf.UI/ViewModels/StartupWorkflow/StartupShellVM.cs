using System.Diagnostics.Contracts;
using Caliburn.Micro;

namespace Netperf_UI.ViewModels.StartupWorkflow
{
    /// <summary>
    /// The window of the first-startup workflow. <see cref="Finish" /> tells the
    /// <see cref="AppController" /> (StartupWorkflowFinishedMsg), which records that the first
    /// startup is done and closes this window.
    /// </summary>
    class StartupShellVM : Conductor<Screen>
    {
        private readonly IEventAggregator _events;

        public StartupShellVM(IEventAggregator events)
        {
            Contract.Requires(events != null);
            _events = events;
            DisplayName = "Welcome to NetPerf";
        }

        public void Finish()
        {
            _events.Publish(new StartupWorkflowFinishedMsg(this));
        }
    }
}
