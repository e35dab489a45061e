/*
 * A message published when the startup workflow completes. It carries the non-null startup shell
 * view model so the handler can close that window.
 */
using System.Diagnostics.Contracts;

namespace Netperf_UI.ViewModels.StartupWorkflow
{
    class StartupWorkflowFinishedMsg
    {
        private readonly StartupShellVM _win;
        public StartupShellVM StartupVM { get { return _win; } }

        public StartupWorkflowFinishedMsg(StartupShellVM vm)
        {
            Contract.Requires(vm!=null);
            _win = vm;
        }
    }
}
