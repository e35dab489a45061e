using System;

namespace Netperf_UI
{
    /// <summary>
    /// The automatic updater as the shell uses it.
    /// </summary>
    interface IAutoUpdateAdaptor : IDisposable
    {
        /// <summary>
        /// Checks for a newer version of NetPerf now.
        /// </summary>
        void StartUpdateCheck();
    }
}
