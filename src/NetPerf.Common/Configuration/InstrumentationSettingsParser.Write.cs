/*
 * Writes the instrumentation settings as one XML root element stamped with a version, holding the
 * application, its parameters, the assembly and exclusion lists, the key file, the working folder
 * and the two report entries. The application, parameters, key file and working folder are skipped
 * entirely when null, so anything reading this layout must treat a missing element as unset. The
 * lists go through WriteElementList, and the reports go through WriteReport.
 */
using System;
using System.Diagnostics.Contracts;
using System.Xml;

namespace NetPerf.Common.Configuration {
  public static partial class InstrumentationSettingsParser {
    /// <summary>
    /// Writes the settings as the .npconfig document that <see cref="Read(XmlReader)"/> reads.
    /// </summary>
    static void Write(XmlWriter writer, IInstrumentationSettings settings) {
      Contract.Requires(writer != null);
      Contract.Requires(settings != null);

      writer.WriteStartElement(RootElementName);
      // The version must be written here, before any child element, because XmlWriter accepts
      // attributes only until the element's content starts.
      writer.WriteAttributeString("version", CurrentVersion.ToStorageString());
      if(settings.ApplicationToRun != null) {
        writer.WriteElementString("application", settings.ApplicationToRun.FullPath);
      }
      if(settings.ApplicationParameters != null) {
        writer.WriteElementString("applicationparameters", settings.ApplicationParameters);
      }
      writer.WriteElementList(settings.AssembliesToInstrument, "assembliesToInstrument", (w, file) => w.WriteElementString("assembly", file.FullPath));
      writer.WriteElementList(settings.InstrumentationExclusions, "exclusions", (w, exclusion) => w.WriteElementString("exclusion", exclusion));
      if(settings.StrongNameKeyFile != null) {
        writer.WriteElementString("keyfile", settings.StrongNameKeyFile.FullPath);
      }
      if(settings.WorkingFolder != null) {
        writer.WriteElementString("workingFolder", settings.WorkingFolder);
      }
      // The summary report always precedes the extract report in the written order.
      WriteReport(writer, settings.SummaryReport, "summaryReport");
      WriteReport(writer, settings.ExtractReport, "extractReport");
      writer.WriteEndElement();
    }
  }
}
