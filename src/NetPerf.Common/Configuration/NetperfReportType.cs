namespace NetPerf.Common.Configuration {
  /// <summary>
  /// The kinds of report: the console writes Summary (HTML) and Extract (XML) reports;
  /// the user interface names the same two Executive and Tabular.
  /// </summary>
  public enum NetperfReportType {
    Summary,
    Extract,
    /// <summary>
    /// The parser never assigns this value; it sets only Summary and Extract.
    /// </summary>
    Executive,
    Tabular
  }
}
