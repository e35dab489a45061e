using System;
using System.Diagnostics.Contracts;
using System.Xml;

namespace NetPerf.Common.Instrumentation {
	public static partial class InstrumentationDataSerializer {
		/// <summary>
		///   Writes the instrumentation data as the XML document that <see cref="Read(XmlReader)"/> reads.
		/// </summary>
		/// <param name="writer">The writer to write with.</param>
		/// <param name="data">The data to be written.</param>
		static void Write(XmlWriter writer, IInstrumentationData data) {
			Contract.Requires(writer != null);
			Contract.Requires(data != null);

			// The root carries version and instanceHash. Read rejects a version below 1 or above
			// CurrentVersion.
			writer.WriteStartElement(RootElementName);
			writer.WriteAttributeString("version", CurrentVersion.ToStorageString());
			writer.WriteAttributeString("instanceHash", data.InstanceHash);
			writer.WriteElementList(data.Assemblies, "assemblies", WriteAssemblyRecord);
			writer.WriteEndElement();
		}

		/// <summary>
		///   Write an <see cref="IModuleRecord"/> to an XML file
		/// </summary>
		/// <param name="writer">The writer to write with.</param>
		/// <param name="record">The <see cref="IModuleRecord"/> to write.</param>
		static void WriteModuleRecord(XmlWriter writer, IModuleRecord record) {
			Contract.Requires(writer != null);
			Contract.Requires(record != null);

			writer.WriteStartElement("module");
			writer.WriteAttributeString("id", record.Id.ToStorageString());
			writer.WriteAttributeString("name", record.Signature);
			// Source files are written before types. The reader switches on element name, so it
			// does not depend on this order.
			writer.WriteElementList(record.SourceFiles, "sourceFiles", WriteSourceFileRecord);
			writer.WriteElementList(record.Types, "types", WriteTypeRecord);
			writer.WriteEndElement();
		}
	}
}
