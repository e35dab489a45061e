using System;
using System.Collections.Generic;

namespace NetPerf.Common.Configuration {
  /// <summary>
  /// A case insensitive dictionary
  /// </summary>
  public sealed class PropertyBag : Dictionary<string, object> {
    /// <summary>
    /// Keys that differ only by case collide, so adding "Width" after "width" throws.
    /// </summary>
    public PropertyBag() : base(StringComparer.OrdinalIgnoreCase) {
    }
  }
}
