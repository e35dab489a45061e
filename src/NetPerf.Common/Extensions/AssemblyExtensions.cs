using System;
using System.Linq;
using System.Reflection;
using NetPerf.Common.Instrumentation;

namespace System.Reflection {
  /// <summary>
  /// Extension methods for <see cref="Assembly"/>.
  /// </summary>
  public static class AssemblyExtensions {
    /// <summary>
    /// Gets the instrumentation data injected into the assembly's manifest module.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <returns>The instrumentation data or n/a.</returns>
    public static IInstrumentationData InstrumentationData(this Assembly assembly) {
      // Only the first module is read. First throws if the assembly reports no modules.
      return assembly.GetModules().First().InstrumentationData();
    }

    /// <summary>
    /// Gets the instrumentation data injected into the given module.
    /// </summary>
    /// <param name="module">The module.</param>
    /// <returns>The instrumentation data or n/a.</returns>
    public static IInstrumentationData InstrumentationData(this Module module) {
      string data = module.InstrumentationDataString();
      IInstrumentationData instData = null;
      // A module without the metadata type or field yields null rather than throwing.
      if(data != null){
        instData = InstrumentationDataSerializer.Read(data).Data;
      }
      return instData;
    }

    public static int ModuleIdentifier(this Assembly assembly) {
      return assembly.GetModules().First().ModuleIdentifier();
    }

    /// <summary>
    /// Returns numeric module ID to assign to the untracked proxy.
    /// The ID is assigned by the instrumentation tool, and extracted
    /// during runtime analysis to seed the starting token value for the
    /// untracked jump proxy.
    /// 
    /// Seeding the starting proxy token ensures that tokens are unique
    /// process-wide when writing the runtime sequence log. Otherwise, 
    /// proxies injected into distinct modules can collide since each 
    /// module begins token assignment at (proxy :: MinToken | 0x0)
    /// </summary>
    /// <param name="module">Module with Netperf instrumentation data.</param>
    public static int ModuleIdentifier(this Module module) {
      // An uninstrumented module returns 0, so all such modules share the same seed.
      Type metadataType = module.GetType("NetPerf.NetPerfMetadata");

      if(metadataType == null) {
        return 0;
      }

      FieldInfo field = metadataType.GetField("ModuleIdentifier");
      if(field == null) {
        return 0;
      }

      // The cast throws unless the field is a static int.
      return (int)field.GetValue(null);
    }

    /// <summary>
    /// Gets the untyped instrumentation data injected into the given module.
    /// </summary>
    /// <param name="module">The module.</param>
    /// <returns>The instrumentation data or n/a.</returns>
    public static string InstrumentationDataString(this Module module) {
      // These names must match what the instrumentation tool injects. GetType returns null when
      // the type is absent.
      Type metadataType = module.GetType("NetPerf.NetPerfMetadata");

      if(metadataType == null) {
        return null;
      }

      FieldInfo field = metadataType.GetField("InstrumentationData");
      if(field == null) {
        return null;
      }

      // A non-string value also gives null, so it looks the same as a missing field.
      return field.GetValue(null) as string;
    }
  }
}
