/*
 * Loads and saves the instrumentation settings XML file. The public Read and Write run their work
 * inside ExceptionHelper.WrapFileOperation, so I/O and parse failures come back as an error tuple
 * rather than an exception. Reading opens the file with comments and whitespace ignored, checks
 * the root element, and dispatches each child element by name into a new InstrumentationSettings.
 * Report children are parsed from their attributes. Writing creates the target folder first, then
 * emits the settings through the writer overload, using WriteReport for each report.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Xml;
using FilePath = NetPerf.Common.FilePath;

namespace NetPerf.Common.Configuration {
  using Error = ErrorTuple;
  using Errors = ErrorTuple<IInstrumentationSettings>;

  public static partial class InstrumentationSettingsParser {
    const int CurrentVersion = 1;
    /// <summary>
    /// Name of the root element, also used as the parent name in the unrecognized-element message.
    /// </summary>
    const string RootElementName = "netperfsettings";

    /// <summary>
    /// Each access builds a new instance, so a caller changing the returned object never alters
    /// what later callers get.
    /// </summary>
    public static IInstrumentationSettings DefaultSettings {
      get { return new InstrumentationSettings(); }
    }
    public static IReportSetting DefaultReport {
      get { return new ReportSetting(); }
    }

    public static Errors Read(FilePath fromFile) {
      Contract.Requires(fromFile != null);
      Contract.Ensures(Contract.Result<Errors>() != null);

      return ExceptionHelper.WrapFileOperation<IInstrumentationSettings>(() => {
        var settings = new XmlReaderSettings {
          IgnoreComments = true,
          IgnoreWhitespace = true
        };

        using(XmlReader reader = XmlReader.Create(fromFile, settings)) {
          // Moves past the XML declaration and any other non-content nodes so the reader sits on
          // the root element when its name is checked.
          reader.MoveToContent();
          return Read(reader);
        }
      });
    }

    static IInstrumentationSettings Read(XmlReader reader) {
      Contract.Requires(reader != null);

      // Child names are matched case-sensitively, and children that are absent keep the
      // constructor defaults. An unknown child throws XmlException, which derives from
      // SystemException, so the wrapper in the public Read turns it into an error result.
      return reader.ReadElement(RootElementName, bag => new InstrumentationSettings(), (r, elementName, data) => {
        switch(elementName) {
        case "application":
          string applicationPath = r.ReadElementString();
          data.ApplicationToRun = FilePath.Parse(applicationPath);
          break;

        case "applicationparameters":
          data.ApplicationParameters = r.ReadElementString();
          break;

        case "assembliesToInstrument":
          data.AssembliesToInstrument = r.ReadElementList(rr => FilePath.Parse(rr.ReadElementString()));
          break;

        case "exclusions":
          data.InstrumentationExclusions = r.ReadElementList(rr => rr.ReadElementString());
          break;

        case "extractReport":
          data.ExtractReport = ReadReport(r, "extractReport", NetperfReportType.Extract);
          break;

        case "keyfile":
          string keyfilePath = r.ReadElementString();
          data.StrongNameKeyFile = FilePath.Parse(keyfilePath);
          break;

        case "summaryReport":
          data.SummaryReport = ReadReport(r, "summaryReport", NetperfReportType.Summary);
          break;

        case "workingFolder":
          string workingFolderPath = r.ReadElementString();
          data.WorkingFolder = FilePath.Parse(workingFolderPath);
          break;

        default:
          throw ExceptionHelper.NewUnrecognizedXmlElement(RootElementName, elementName);
        }
      });
    }

    /// <summary>
    /// Builds a report from its attributes. "active" is required and goes through Boolean.Parse,
    /// which accepts "True" or "false" in any case; a missing key or another value throws, and the
    /// wrapper catches that. "outputFile" is optional and becomes null when absent.
    /// </summary>
    static IReportSetting ReadReport(XmlReader reader, string elementName, NetperfReportType reportType) {
      Contract.Requires(reader != null);

      return reader.ReadElement(elementName, bag => new ReportSetting {
        IsActive = Boolean.Parse((string)bag["active"]),
        OutputType = reportType,
        OutputFile = bag.ContainsKey("outputFile") ? FilePath.Parse(((string)bag["outputFile"])) : null
      });
    }

    public static Error Write(FilePath toFile, IInstrumentationSettings settings) {
      Contract.Requires(toFile != null);
      Contract.Requires(settings != null);
      Contract.Ensures(Contract.Result<Error>() != null);

      return ExceptionHelper.WrapFileOperation(() => {
        var writerSettings = new XmlWriterSettings {
          CloseOutput = true,
          Indent = true,
          IndentChars = " ",
          OmitXmlDeclaration = false,
          CheckCharacters = true
        };
        // XmlWriter.Create does not create folders, so writing to a new location would fail
        // without this. CreateDirectory also creates any missing intermediate folders.
        if(!Directory.Exists(toFile.ParentDirectory)) {
          Directory.CreateDirectory(toFile.ParentDirectory);
        }

        using(XmlWriter writer = XmlWriter.Create(toFile, writerSettings)) {
          Write(writer, settings);
        }
      });
    }

    /// <summary>
    /// A null report writes nothing, so a later read leaves that property at its default. The bool
    /// is written as "True" or "False", which ReadReport parses back, and a null output file omits
    /// the attribute, matching the ContainsKey check on read.
    /// </summary>
    static void WriteReport(XmlWriter writer, IReportSetting report, string elementName) {
      Contract.Requires(writer != null);
      Contract.Requires(!String.IsNullOrEmpty(elementName));

      if(report != null) {
        writer.WriteStartElement(elementName);
        writer.WriteAttributeString("active", report.IsActive.ToString());
        if(report.OutputFile != null) {
          writer.WriteAttributeString("outputFile", report.OutputFile.FullPath);
        }
        writer.WriteEndElement();
      }
    }
  }
}
