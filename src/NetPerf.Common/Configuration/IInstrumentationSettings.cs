using System.Collections.Generic;

namespace NetPerf.Common.Configuration
{
    /// <summary>
    /// The settings of a .npconfig file: what to instrument, what to run and which reports to write.
    /// </summary>
    public interface IInstrumentationSettings : IDataErrorInfoEx
    {
        FilePath ApplicationToRun { get; set; }

        string ApplicationParameters { get; set; }

        FilePath StrongNameKeyFile { get; set; }

        /// <summary>
        /// There is only a getter here; the parser replaces the whole list through an internal
        /// setter on the implementation.
        /// </summary>
        IList<FilePath> AssembliesToInstrument { get; }

        /// <summary>
        /// Exclusions are plain strings, written back verbatim as exclusion elements.
        /// </summary>
        IList<string> InstrumentationExclusions { get; }

        IReportSetting SummaryReport { get; set; }

        IReportSetting ExtractReport { get; set; }

        string WorkingFolder { get; set; }
    }
}
