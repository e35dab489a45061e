using System.Diagnostics.Contracts;
using wyDay.Controls;

namespace Netperf_UI
{
    /// <summary>
    /// Lets the shell drive the main window's <see cref="AutomaticUpdater" /> control; once
    /// disposed it no longer drives it.
    /// </summary>
    class AutoUpdateAdaptor : IAutoUpdateAdaptor
    {
        private AutomaticUpdater _updater;

        public AutoUpdateAdaptor(AutomaticUpdater updater)
        {
            Contract.Requires(updater != null);
            _updater = updater;
        }

        public void StartUpdateCheck()
        {
            // After Dispose the reference is null and a check does nothing.
            if (_updater != null)
                _updater.ForceCheckForUpdate(true);
        }

        public void Dispose()
        {
            // Drops the reference only; the updater control itself is not disposed here.
            _updater = null;
        }
    }
}
