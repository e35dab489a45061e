namespace NetPerf.Common.Configuration {
  /// <summary>
  /// Where the main window stands; ScreenState is 0 (normal), 1 (minimized) or 2 (maximized).
  /// </summary>
  public interface IScreenPosition {
    double ScreenLeft { get; set; }
    double ScreenTop { get; set; }
    double ScreenHeight { get; set; }
    double ScreenWidth { get; set; }
    /// <summary>
    /// It is stored as a plain int, and values outside 0 to 2 are not rejected here.
    /// </summary>
    int ScreenState { get; set; }
  }
}
