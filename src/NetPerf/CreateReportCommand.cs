/*
 * Writes a timing report to a file, either as the raw XML from TimingDataInformation.ToXmlReport
 * or as that XML run through an XSLT stylesheet. CreateReport clears and opens the output file,
 * then dispatches on TypeOfReport. Both report paths build the XML once into a static memory
 * stream and reuse it. So the first map and data given fix the content of every later report in
 * the process.
 */
namespace NetPerf
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Xsl;

    using NetPerf.Common;
    using NetPerf.Common.Configuration;
    using NetPerf.Core;

    internal class CreateReportCommand
    {
        public FilePath OutputFile { get; set; }
        public NetperfReportType TypeOfReport { get; set; }

        /// <summary>
        /// Shared by all instances; it stays null until EnsureMemoryStream first fills it.
        /// </summary>
        private static MemoryStream XmlReportData { get; set; }

        public void CreateReport(IInstrumentationDataMapAndInstances map, TimingDataInformation data)
        {
            // if file exists, delete it before
            try
            {
                // FileMode.OpenOrCreate does not truncate an existing file, so removing it first
                // keeps old bytes from surviving past the new content.
                if (File.Exists(OutputFile))
                {
                    File.Delete(OutputFile);
                }
            }
            catch (Exception)
            {
                // ignore if any problem deleting
            }

            using (FileStream outputFileStream = File.Open(OutputFile, FileMode.OpenOrCreate, FileAccess.Write))
            {
                // Any value other than Summary or Extract throws, but only after the output file
                // has already been opened.
                switch (this.TypeOfReport)
                {
                    case NetperfReportType.Summary:
                        this.CreateSummaryReport(map, data, outputFileStream);
                        break;

                    case NetperfReportType.Extract:
                        this.CreateExtractReport(map, data, outputFileStream);
                        break;

                    default:
                        throw new InvalidOperationException("Unrecognized enumeration '" + this.TypeOfReport + "'");
                }
            }
        }

        private void CreateSummaryReport(IInstrumentationDataMapAndInstances map, TimingDataInformation data, Stream outputStream)
        {
            EnsureMemoryStream(map, data);

            // The stylesheet must sit in the folder returned by NetperfHelpers.NetperfFolder, or
            // the report fails before any output is written.
            var xslFileName = Path.Combine(NetperfHelpers.NetperfFolder(), "netperfmainreport.xsl");
            if (!File.Exists(xslFileName))
            {
                throw new InvalidOperationException("Xslt File is missing '" + xslFileName + "'");
            }

            // Passing true turns on XSLT debugging for the compiled stylesheet.
            var xsltSheet = new XslCompiledTransform(true);
            xsltSheet.Load(xslFileName);

            var reportReader = XmlReader.Create(XmlReportData, null);

            // when saving it with an identity transformation then the xml:space="preserve" attributes get erased.
            XmlWriterSettings outputSettings = xsltSheet.OutputSettings.Clone();
            // Turns off character checking so that characters not allowed in XML do not make the
            // writer throw.
            outputSettings.CheckCharacters = false;
            var outputWriter = XmlWriter.Create(outputStream, outputSettings);
            xsltSheet.Transform(reportReader, null, outputWriter, new XmlUrlResolver());
        }

        private void CreateExtractReport(IInstrumentationDataMapAndInstances map, TimingDataInformation data, Stream outputStream)
        {
            EnsureMemoryStream(map, data);

            XmlReportData.Position = 0;
            XmlReportData.WriteTo(outputStream);
        }

        private static void EnsureMemoryStream(IInstrumentationDataMapAndInstances map, TimingDataInformation data)
        {
            // Later calls skip generation and ignore their own map and data arguments.
            if (XmlReportData == null)
            {
                XmlReportData = new MemoryStream();
                data.ToXmlReport(map, XmlReportData);
            }

            // make sure it is always position at the beginning. even if it was initialized at a different place.
            XmlReportData.Position = 0;
        }
    }
}
