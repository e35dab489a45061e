
/*
 * Plain mutable holder for one report's active flag, output file and report kind.
 */
namespace NetPerf.Common.Configuration {
  public class ReportSetting : IReportSetting {
    public bool IsActive { get; set; }
    public FilePath OutputFile { get; set; }
    public NetperfReportType OutputType { get; set; }
  }
}
