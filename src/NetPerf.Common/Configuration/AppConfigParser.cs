/*
 * Reads and writes the application config as XML. Read opens the file with comments and whitespace
 * skipped and passes the root element to ReadAppConfig. ReadAppConfig starts from a fresh
 * DefaultConfig and overwrites only the values found as child elements, so missing ones keep their
 * defaults. Helpers parse the window position from attributes and the problem options from child
 * elements, and an unknown child element throws. Write mirrors this: it creates the parent
 * directory if needed, then emits the root with a version attribute and its children.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Xml;

namespace NetPerf.Common.Configuration
{
    public static class AppConfigParser
    {
        #region Constants

        /// <summary>
        /// Emitted as the root element's version attribute by Write.
        /// </summary>
        private const int CurrentVersion = 1;
        /// <summary>
        /// Root element name used by both Read and Write, and the parent name reported for
        /// unrecognized elements.
        /// </summary>
        private const string RootElementName = "NetPerfConfiguration";

        #endregion

        #region Immutable Static Fields

        /// <summary>
        /// In place of an XSD file, a default config class instance can be emitted immediately
        /// prior to parsing the XML file, thus filling in any values that are missing from the
        /// XML file with default values.
        /// </summary>
        public static IAppConfig DefaultConfig
        {
            // A new instance is built on every access, so a caller can change the result without
            // affecting later defaults.
            get
            {
                // RecentSettingFiles is not set here, so it stays the empty list created by the
                // AppConfig constructor.
                return new AppConfig()
                    {
                        HasFinishedFirstStartup = false,
                        ParticipateInCEIP = true,
                        MainWindowPosition = new ScreenPosition()
                            {
                                ScreenHeight = 550,
                                ScreenLeft = 100,
                                ScreenTop = 100,
                                ScreenWidth = 600
                            },
                        ProblemReportingOptions = new ProblemReportingOptions()
                            {
                                CanContactForInfo = true,
                                ContactOption = ReportOnError.Ask,
                                UserEmail = null
                            }
                    };
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Requires a non-null path; the reader is disposed inside the wrapper, and the parsed
        /// config or the wrapper's error comes back as an ErrorTuple.
        /// </summary>
        public static ErrorTuple<IAppConfig> Read(FilePath fromFile)
        {
            Contract.Requires(fromFile != null);
            Contract.Ensures(Contract.Result<ErrorTuple<IAppConfig>>() != null);

            var ret = ExceptionHelper.WrapFileOperation(() =>
                {
                    var settings = new XmlReaderSettings
                        {
                            IgnoreComments = true,
                            IgnoreWhitespace = true
                        };
                    using (XmlReader reader = XmlReader.Create(fromFile, settings))
                    {
                        // Moves past the XML declaration and any leading non-content nodes, so the
                        // reader sits on the root element that ReadAppConfig expects.
                        reader.MoveToContent();

                        return ReadAppConfig(reader);
                    }
                });
            return ret;
        }

        static IAppConfig ReadAppConfig(XmlReader reader)
        {
            Contract.Requires(reader != null);
            Contract.Ensures(Contract.Result<IAppConfig>() != null);

            // The factory ignores the root's attribute bag and starts from DefaultConfig, cast to
            // AppConfig so the internal setters can be reached; the callback gets a child
            // element's name, which selects the value to overwrite.
            var ret = reader.ReadElement(RootElementName, bag => (AppConfig)DefaultConfig,
                          (rdr, elementName, appConfig) =>
                              {
                                  switch (elementName)
                                  {
                                      case "ceip":
                                          // ReadElementContentAsBoolean accepts only the XML
                                          // Schema forms true, false, 1 and 0.
                                          appConfig.ParticipateInCEIP = reader.ReadElementContentAsBoolean();
                                          break;
                                      case "finishedStartup":
                                          appConfig.HasFinishedFirstStartup = reader.ReadElementContentAsBoolean();
                                          break;
                                      case "mainWindowPosition":
                                          appConfig.MainWindowPosition = ReadScreenPosition(reader);
                                          break;
                                      case "recentSettingFiles":
                                          // Each entry's text is parsed into a FilePath and
                                          // appended; the list starts empty, so after one
                                          // recentSettingFiles element it holds exactly the file's
                                          // entries.
                                          var recentFiles = reader.ReadElementList(r => FilePath.Parse(r.ReadElementString()));
                                          appConfig.RecentSettingFiles.AddRange(recentFiles);
                                          break;
                                      case "problemOptions":
                                          // The values are copied one by one into the existing
                                          // options object instead of replacing it.
                                          // ReadProblemReportingOptions starts from a bare
                                          // ProblemReportingOptions, so a child missing from the
                                          // file sets that constructor's value rather than the
                                          // DefaultConfig one. For example, without contactWhen,
                                          // ContactOption no longer stays Ask.
                                          var options = ReadProblemReportingOptions(reader);
                                          appConfig.ProblemReportingOptions.CanContactForInfo = options.CanContactForInfo;
                                          appConfig.ProblemReportingOptions.ContactOption = options.ContactOption;
                                          appConfig.ProblemReportingOptions.UserEmail = options.UserEmail;
                                          break;
                                      default:
                                          // An unknown child element throws and ends
                                          // ReadAppConfig, so the file is not applied in part.
                                          throw ExceptionHelper.NewUnrecognizedXmlElement(RootElementName, elementName);
                                  }
                              });
            return ret;
        }

        static IScreenPosition ReadScreenPosition(XmlReader reader)
        {
            Contract.Requires(reader != null);
            Contract.Ensures(Contract.Result<IScreenPosition>() != null);

            // Every position value comes from an attribute string in the bag; the whole
            // ScreenPosition replaces the default one, with no per-field fallback to
            // DefaultConfig.
            var ret = reader.ReadElement("mainWindowPosition", bag => new ScreenPosition
                {
                    ScreenTop = ((string)bag["top"]).ParseDoubleStorageString(),
                    ScreenLeft = ((string)bag["left"]).ParseDoubleStorageString(),
                    ScreenWidth = ((string)bag["width"]).ParseDoubleStorageString(),
                    ScreenHeight = ((string)bag["height"]).ParseDoubleStorageString(),
                    ScreenState = ((string)bag["state"]).ParseStorageString()
                });
            return ret;
        }

        static IProblemReportingOptions ReadProblemReportingOptions(XmlReader reader)
        {
            Contract.Requires(reader != null);
            Contract.Ensures(Contract.Result<IProblemReportingOptions>() != null);

            // Starts from a bare ProblemReportingOptions; only the child elements present in the
            // file set its values.
            var ret = reader.ReadElement("problemOptions", bag => new ProblemReportingOptions(),
                                         (rdr, elementName, options) =>
                                             {
                                                 switch (elementName)
                                                 {
                                                     case "canContact":
                                                         options.CanContactForInfo = reader.ReadElementContentAsBoolean();
                                                         break;
                                                     case "contactWhen":
                                                         // contactWhen holds the enum member name, as Write
                                                         // produces it with ToString.
                                                         options.ContactOption = reader.ReadElementAsEnum<ReportOnError>();
                                                         break;
                                                     case "contactEmail":
                                                         options.UserEmail = reader.ReadElementContentAsString();
                                                         break;
                                                     default:
                                                         throw ExceptionHelper.NewUnrecognizedXmlElement("problemOptions", elementName);
                                                 }
                                             });
            return ret;
        }

        /// <summary>
        /// The directory is created first because opening a file in a missing folder fails.
        /// CheckCharacters makes the writer throw on characters that are invalid in XML, for
        /// example in the email value.
        /// </summary>
        public static ErrorTuple Write(FilePath toFile, IAppConfig config)
        {
            Contract.Requires(toFile != null);
            Contract.Requires(config != null);
            Contract.Ensures(Contract.Result<ErrorTuple>() != null);

            var ret = ExceptionHelper.WrapFileOperation(() =>
                {
                    var settings = new XmlWriterSettings
                        {
                            CloseOutput = true,
                            Indent = true,
                            IndentChars = " ",
                            OmitXmlDeclaration = false,
                            CheckCharacters = true
                        };
                    if (!DirectoryStub.Exists(toFile.ParentDirectory))
                        DirectoryStub.CreateDirectory(toFile.ParentDirectory);

                    using (var writer = XmlWriter.Create(toFile, settings))
                    {
                        Write(writer, config);
                    }
                });
            return ret;
        }

        static void Write(XmlWriter writer, IAppConfig config)
        {
            Contract.Requires(writer != null);
            Contract.Requires(config != null);

            writer.WriteStartElement(RootElementName);
            // The version attribute comes from CurrentVersion through ToStorageString.
            writer.WriteAttributeString("version", CurrentVersion.ToStorageString());

            // The booleans are lower-cased because bool.ToString gives "True", which
            // ReadElementContentAsBoolean rejects on load.
            writer.WriteElementString("ceip", config.ParticipateInCEIP.ToString().ToLowerInvariant());
            writer.WriteElementString("finishedStartup", config.HasFinishedFirstStartup.ToString().ToLowerInvariant());

            Write(writer, config.MainWindowPosition);

            // Each recent file becomes a setting element holding its FullPath, which Read passes
            // back through FilePath.Parse.
            writer.WriteElementList(config.RecentSettingFiles, "recentSettingFiles", (w, item) => w.WriteElementString("setting", item.FullPath));

            Write(writer, config.ProblemReportingOptions);

            writer.WriteEndElement();
        }

        static void Write(XmlWriter writer, IScreenPosition mainWindowPosition)
        {
            Contract.Requires(writer != null);
            Contract.Requires(mainWindowPosition != null);

            writer.WriteStartElement("mainWindowPosition");

            // Each double goes out through ToStorageString and is read back by
            // ParseDoubleStorageString in ReadScreenPosition.
            writer.WriteAttributeString("top", mainWindowPosition.ScreenTop.ToStorageString());
            writer.WriteAttributeString("left", mainWindowPosition.ScreenLeft.ToStorageString());
            writer.WriteAttributeString("width", mainWindowPosition.ScreenWidth.ToStorageString());
            writer.WriteAttributeString("height", mainWindowPosition.ScreenHeight.ToStorageString());
            // The state is written through ToStorageString, and ReadScreenPosition reads it back
            // with ParseStorageString.
            writer.WriteAttributeString("state", mainWindowPosition.ScreenState.ToStorageString());

            writer.WriteEndElement();
        }

        static void Write(XmlWriter writer, IProblemReportingOptions options)
        {
            Contract.Requires(writer != null);
            Contract.Requires(options != null);

            // The child element names here match the cases that ReadProblemReportingOptions
            // accepts; any other name would make the load throw.
            writer.WriteStartElement("problemOptions");

            writer.WriteElementString("canContact", options.CanContactForInfo.ToString().ToLowerInvariant());
            writer.WriteElementString("contactWhen", options.ContactOption.ToString());
            // A null UserEmail, as in DefaultConfig, is written as an empty element, which
            // ReadElementContentAsString loads back as an empty string rather than null.
            writer.WriteElementString("contactEmail", options.UserEmail);

            writer.WriteEndElement();
        }

        #endregion
    }
}
