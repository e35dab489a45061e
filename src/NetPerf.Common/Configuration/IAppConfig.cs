using System.Collections.Generic;

namespace NetPerf.Common.Configuration
{
    /// <summary>
    /// The user interface's own settings, kept in UiConfiguration.xml.
    /// </summary>
    public interface IAppConfig
    {
        #region Properties

        bool ParticipateInCEIP { get; set; }

        bool HasFinishedFirstStartup { get; set; }

        /// <summary>
        /// There is no setter, so callers change the recent files by editing the returned list in
        /// place.
        /// </summary>
        IList<FilePath> RecentSettingFiles { get; }

        IScreenPosition MainWindowPosition { get; }

        IProblemReportingOptions ProblemReportingOptions { get; }

        #endregion
    }
}
