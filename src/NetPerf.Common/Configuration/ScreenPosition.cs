/*
 * Stores a window's left, top, size and display state. A new instance has zero size, NaN for left
 * and top, and state 0.
 */
using System.Diagnostics.Contracts;

namespace NetPerf.Common.Configuration {
  internal class ScreenPosition : IScreenPosition {
    int displayState;

    public double ScreenLeft { get; set; }
    public double ScreenTop { get; set; }
    public double ScreenHeight { get; set; }
    public double ScreenWidth { get; set; }

    /// <summary>
    /// Contracts hold the state to the range 0 to 2 on both get and set.
    /// </summary>
    public int ScreenState {
      get {
        Contract.Ensures(Contract.Result<int>() >= 0 && Contract.Result<int>() <= 2);
        return this.displayState;
      }
      set {
        Contract.Requires(value >= 0 && value <= 2);
        this.displayState = value;
      }
    }

    public ScreenPosition() {
      this.ScreenHeight = 0;
      this.ScreenWidth = 0;
      this.ScreenLeft = double.NaN;
      this.ScreenTop = double.NaN;
      this.ScreenState = 0;
    }
  }
}
