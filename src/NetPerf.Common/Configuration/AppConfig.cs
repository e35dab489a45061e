/*
 * Holds the application settings in memory: two flags, the recent setting files list, the main
 * window position and the problem-reporting options.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace NetPerf.Common.Configuration
{
    class AppConfig : IAppConfig
    {
        #region Fields

        IList<FilePath> recent;
        IScreenPosition mainWindowPos;
        IProblemReportingOptions options;

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor fills every object-valued property, so each getter's non-null Ensures
        /// contract holds from the start.
        /// </summary>
        public AppConfig()
        {
            RecentSettingFiles = new List<FilePath>();
            MainWindowPosition = new ScreenPosition();
            ProblemReportingOptions = new ProblemReportingOptions();
        }

        #endregion

        #region Properties

        public bool ParticipateInCEIP
        {
            get;
            set;
        }

        public bool HasFinishedFirstStartup
        {
            get;
            set;
        }

        public IList<FilePath> RecentSettingFiles
        {
            get
            {
                Contract.Ensures(Contract.Result<IList<FilePath>>() != null);
                return recent;
            }
            // Private setter: the list is assigned only in the constructor, so callers such as the
            // parser add to it rather than replace it.
            private set { recent = value; }
        }

        public IScreenPosition MainWindowPosition
        {
            get
            {
                Contract.Ensures(Contract.Result<IScreenPosition>() != null);
                return mainWindowPos;
            }
            // Internal setters let the parser and DefaultConfig swap in new objects; assigning
            // null here would break the getter's non-null contract.
            internal set { mainWindowPos = value; }
        }

        public IProblemReportingOptions ProblemReportingOptions
        {
            get
            {
                Contract.Ensures(Contract.Result<IProblemReportingOptions>() != null);
                return options;
            }
            internal set { options = value; }
        }

        #endregion
    }
}
