namespace NetPerf.Common.Configuration
{
    /// <summary>
    /// What to do with a problem report when an error occurs.
    /// </summary>
    public enum ReportOnError
    {
        /// <summary>
        /// This is the default that ProblemReportingOptions sets.
        /// </summary>
        Ask,
        Automatic,
        Never
    }
}
