/*
 * Starts the UI by showing the shell view model through the window manager, and handles two
 * aggregator messages. A finished startup workflow marks first startup as done in the app config
 * and closes that workflow's window, and a Webpage message opens its address.
 */
using System.Diagnostics.Contracts;
using NetPerf.Common.Configuration;
using Netperf_UI.ViewModels;
using Netperf_UI.ViewModels.StartupWorkflow;

namespace Netperf_UI
{
    class AppController: Caliburn.Micro.IHandle<Netperf_UI.ViewModels.StartupWorkflow.StartupWorkflowFinishedMsg>,
                         Caliburn.Micro.IHandle<Webpage>
    {
        private readonly IWindowManagerEx _winManager;
        private readonly Caliburn.Micro.IEventAggregator _events;

        public AppController(IWindowManagerEx windowManager, Caliburn.Micro.IEventAggregator aggregator)
        {
            Contract.Requires(windowManager != null);
            Contract.Requires(aggregator != null);

            _winManager = windowManager;
            _events = aggregator;
        }

        public void StartApplication()
        {
            // ShellVM is resolved from Caliburn's IoC container at call time, so the container
            // must be configured before this runs.
            _winManager.ShowWindow(Caliburn.Micro.IoC.Get<ShellVM>());
        }

        #region workflow handlers

        public void Handle(StartupWorkflowFinishedMsg message)
        {
            // The flag goes on the IAppConfig instance the container returns. TryClose then asks
            // the startup view model to close itself.
            Caliburn.Micro.IoC.Get<IAppConfig>().HasFinishedFirstStartup = true;
            message.StartupVM.TryClose();
        }

        public void Handle(Webpage message)
        {
            message.OpenUrl();
        }

        #endregion
    }
}
