/*
 * Holds the totals of a profiled run and a list of per-method timings, and writes them out as an
 * XML report. The root element carries the five totals as attributes and contains a process
 * element for each process the map lists. After those comes a method element for each TimingData,
 * ordered by descending MethodTime. Module, type and signature names are added only when the map
 * knows the method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace NetPerf.Core
{
    /// <summary>
    /// The timing of a whole profiled run: the totals and the time of each method.
    /// </summary>
    public class TimingDataInformation
    {
        public TimingDataInformation()
        {
            // The list is created once and the setter is private, so callers add to this list
            // rather than replace it.
            this.TimingElements = new List<TimingData>();
        }

        public List<TimingData> TimingElements { get; private set; }

        public long TotalExecutionTimeTaken { get; set; }

        public long TotalMethodTime { get; set; }

        public long TotalChildTime { get; set; }

        public long TotalSumMethodTime { get; set; }

        public long TotalSumChildTime { get; set; }

        /// <summary>
        /// Writes the extract report: the totals, the processes and each method with its signatures and times.
        /// </summary>
        public void ToXmlReport(IInstrumentationDataMapAndInstances map, Stream stream)
        {
            // CloseOutput is false, so the caller's stream stays open after the writer is
            // disposed, and the caller remains its owner.
            var settings = new XmlWriterSettings { Indent = true, CloseOutput = false };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartElement("netperfReport");
                writer.WriteAttributeString("totalExecutionTime", this.TotalExecutionTimeTaken.ToStorageString());
                writer.WriteAttributeString("totalMethodTime", this.TotalMethodTime.ToStorageString());
                writer.WriteAttributeString("totalChildTime", this.TotalChildTime.ToStorageString());
                writer.WriteAttributeString("totalSumMethodTime", this.TotalSumMethodTime.ToStorageString());
                writer.WriteAttributeString("totalSumChildTime", this.TotalSumChildTime.ToStorageString());

                foreach (TimingProcess process in map.ProcessList())
                {
                    writer.WriteStartElement("process");
                    writer.WriteAttributeString("id", process.ProcessId);
                    writer.WriteAttributeString("name", process.ProcessName);
                    writer.WriteAttributeString("ticksPerSecond", process.TicksPerSecond.ToStorageString());
                    writer.WriteEndElement();
                }

                // OrderByDescending is a stable sort, so ties keep their list order. For example,
                // method times 5, 9, 5 come out as 9, then the two 5s in their original order.
                foreach (TimingData data in this.TimingElements.OrderByDescending(item => item.MethodTime))
                {
                    // Looked up by module id and method id. A null result drops the module, type
                    // and signature attributes, but the ids and times are still written.
                    InstrumentationMethodDataMapping mapping = map.InstrumentDataForMethod(data.ModuleId, data.MethodId);
                    writer.WriteStartElement("method");
                    writer.WriteAttributeString("processId", data.ProcessId);
                    writer.WriteAttributeString("moduleId", data.ModuleId);
                    writer.WriteAttributeString("methodId", data.MethodId);
                    if (mapping != null)
                    {
                        writer.WriteAttributeString("module", mapping.Module.name);
                        writer.WriteAttributeString("type", mapping.Type.signature);
                        writer.WriteAttributeString("signature", mapping.Method.signature);
                    }
                    writer.WriteAttributeString("methodTime", data.MethodTime.ToStorageString());
                    writer.WriteAttributeString("childTime", data.ChildTime.ToStorageString());
                    writer.WriteEndElement();
                }

                // Closes the root element. Disposing the writer at the end of the using block
                // flushes everything to the stream.
                writer.WriteEndElement();
            }
        }
    }
}
