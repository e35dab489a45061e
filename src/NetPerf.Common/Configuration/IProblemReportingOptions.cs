namespace NetPerf.Common.Configuration
{
    /// <summary>
    /// Options on reporting when errors occur.
    /// </summary>
    public interface IProblemReportingOptions
    {
        bool CanContactForInfo { get; set; }

        ReportOnError ContactOption { get; set; }

        /// <summary>
        /// This is checked as an email address only while CanContactForInfo is true.
        /// </summary>
        string UserEmail { get; set; }
    }
}
