using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Diagnostics.Contracts;
using NetPerf.Common.Configuration;

namespace NetPerf.Common.Instrumentation {
	/// <summary>
	///   Serializes and deserializes an <see cref="IInstrumentationData"/> structure.
	/// </summary>
	[Pure]
	public static partial class InstrumentationDataSerializer {

		private const string CustomAttributes    = "customAttributes";
		private const string CustomAttribute     = "customAttribute";
		private const string RootElementName     = "InstrumentationData";
		private const string GenericArguments    = "genericArguments";
		private const string GenericArgument     = "genericArgument";
		/// <summary>
		/// Written into every file. Read refuses anything higher, so raising this makes older
		/// readers reject newer files.
		/// </summary>
		public const int     CurrentVersion      = 1;

		/// <summary>
		///   Reads instrumentation data from a file by the given file <paramref name="fromFile"/>
		///   and parses into <see cref="IInstrumentationData"/> <see langword="structure"/>.
		/// </summary>
		/// <param name="fromFile">The path of the file to read.</param>
		/// <returns>
		///   A structure containing instrumentation data.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///   <paramref name="fromFile"/> is <see langword="null"/>.
		/// </exception>
		/// <exception cref="FileNotFoundException">
		///   <paramref name="fromFile"/> cannot be found.
		/// </exception>
		/// <exception cref="SecurityException">
		///   The caller does not have the required permission to access <paramref name="fromFile"/>.
		/// </exception>
		/// <exception cref="UnauthorizedAccessException">
		///   The caller does not have the required permission to access <paramref name="fromFile"/>.
		/// </exception>
		/// <exception cref="PathTooLongException">
		///   The specified directory, file name, or both exceed the system-defined maximum length.
		/// </exception>
		/// <exception cref="IOException">
		///   An I/O error has occurred.
		/// </exception>
		/// <exception cref="XmlException">
		///   <paramref name="fromFile"/> contains invalid or otherwise unparsable data.
		/// </exception>
		/// <exception cref="XmlSchemaException">
		///   <paramref name="fromFile"/> contains XML that does conform to the expected schema.
		/// </exception>
		/// <exception cref="XmlSchemaValidationException">
		///   <paramref name="fromFile"/> contains XML that does conform to the expected validation schema.
		/// </exception>
		public static ErrorTuple<IInstrumentationData> Read(FilePath fromFile) {
			Contract.Requires(fromFile != null);
			Contract.Ensures(Contract.Result<ErrorTuple<IInstrumentationData>>() != null);

			return ExceptionHelper.WrapFileOperation(()=> {
				// IgnoreWhitespace matters because the file writer indents its output, and the
				// readers below switch on LocalName expecting element nodes.
				var settings = new XmlReaderSettings { IgnoreComments= true, IgnoreWhitespace= true, };
				using (var reader= XmlReader.Create(fromFile, settings)) {
					// Skips the XML declaration so the reader stands on the root element, whose
					// name Read(XmlReader) checks.
					reader.MoveToContent();
					return Read(reader);
				}
			});
		}

		/// <summary>
		///   Reads instrumentation data from a given XML document <paramref name="data"/>
		///   and parses into <see cref="IInstrumentationData"/> <see langword="structure"/>.
		/// </summary>
		/// <param name="data">Instrumentation data to read.</param>
		/// <returns>
		///   A structure containing instrumentation data.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///   <paramref name="data"/> is <see langword="null"/>.
		/// </exception>
		/// <exception cref="XmlException">
		///   <paramref name="data"/> is empty or contains invalid or otherwise unparsable data.
		/// </exception>
		/// <exception cref="XmlSchemaException">
		///   <paramref name="data"/> contains XML that does conform to the expected schema.
		/// </exception>
		/// <exception cref="XmlSchemaValidationException">
		///   <paramref name="data"/> contains XML that does conform to the expected validation schema.
		/// </exception>
		public static ErrorTuple<IInstrumentationData> Read(string data) {
			Contract.Requires(data != null);
			Contract.Ensures(Contract.Result<ErrorTuple<IInstrumentationData>>() != null);

			return ExceptionHelper.WrapFileOperation(()=> {
				// Same settings as the file path. Strings from WriteAsString have no declaration,
				// and MoveToContent handles both cases.
				var settings = new XmlReaderSettings { IgnoreComments= true, IgnoreWhitespace= true, };
				using (var sr= new StringReader(data))
				using (var reader= XmlReader.Create(sr, settings)) {
					reader.MoveToContent();
					return Read(reader);
				}
			});
		}

		/// <summary>
		///   Reads instrumentation data from a given XML document <paramref name="reader"/>
		///   and parses into <see cref="IInstrumentationData"/> <see langword="structure"/>.
		/// </summary>
		/// <param name="reader">Instrumentation data to read.</param>
		/// <returns>
		///   A structure containing instrumentation data.
		/// </returns>
		/// <exception cref="XmlException">
		///   <paramref name="reader"/> cannot be parsed as <see cref="IInstrumentationData"/>.
		/// </exception>
		/// <exception cref="XmlSchemaException">
		///   <paramref name="reader"/> does conform to the expected schema.
		/// </exception>
		/// <exception cref="XmlSchemaValidationException">
		///   <paramref name="reader"/> doesn't match a validation schema.
		/// </exception>
		static IInstrumentationData Read(XmlReader reader) {
			Contract.Requires(reader != null);
			Contract.Ensures(Contract.Result<IInstrumentationData>() != null);

			var rootName = reader.LocalName;

			// The root name is compared case-insensitively. A missing name is reported as "NULL".
			if (!rootName.IgnoreCaseEq(RootElementName))
				throw new XmlException("Cannot read files of type '" + (rootName ?? "NULL") + "'");

			// read the version number, if any, to confirm we can read this file
			var version = -1;
			var instanceHash = string.Empty;
			while (reader.MoveToNextAttribute()) {
				if (reader.LocalName == "version")
					version = reader.ReadAttributeAsInt();
				if (reader.LocalName == "instanceHash")
					instanceHash = reader.Value;
			}
			// Together with the next check, this limits accepted versions to 1 through
			// CurrentVersion, which is only 1 at present.
			if (version < 1)
				throw new XmlException("Missing or invalid file version. Unable to parse files without a file version.");
			if (version > CurrentVersion)
				throw new XmlException("Unable to read files later than version " + CurrentVersion);

			reader.ReadStartElement();
			// The instanceHash from the file replaces the constructor's random one. It stays an
			// empty string when the attribute is absent.
			var instrumentationData = new InstrumentationData {
				InstanceHash = instanceHash,
			};
			// Only an "assemblies" child is accepted. Any other element name throws.
			while (reader.IsWithinElement(rootName)) {
				switch (reader.LocalName) {
					case "assemblies":
						var assemblies= reader.ReadElementList(InstrumentationDataSerializer.ReadAssemblyRecord);
						instrumentationData.LinkAssemblies(assemblies);
						break;
					default:
						throw ExceptionHelper.NewUnrecognizedXmlElement(rootName, reader.LocalName);
				}
			}
			// The end tag is consumed only if the reader is actually standing on it.
			if(reader.IsEndElement(RootElementName))
				reader.ReadEndElement();

			return instrumentationData;
		}

		/// <summary>
		///   Reads a single assembly record from the reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns>The assembly record.</returns>
		static IAssemblyRecord ReadAssemblyRecord(XmlReader reader) {
			Contract.Requires(reader != null);
			Contract.Ensures(Contract.Result<IAssemblyRecord>() != null);

			// Assembly Ids are never written, so each read assigns a fresh one. Child modules are
			// parented with that new Id.
			var record = reader.ReadElement(
				"assembly",
				bag => new AssemblyRecord(
					UniqueIdGenerator.NextId(typeof(AssemblyRecord)),
					(string)bag["identity"],
					(string)bag["preInstrumentedHash"],
					HashAlgorithm.FromString((string)bag["preInstrumentedHashAlgorithm"])
				),
				(rdr, elementName, assemblyRec)=> {
					switch (elementName) {
						case "modules":
							// Passes the Id of the record just created, not any Id from the file.
							var moduleRecords= reader.ReadElementList(r => ReadModuleRecord(r, assemblyRec.Id));
							assemblyRec.LinkModules(moduleRecords);
							break;
						default:
							throw ExceptionHelper.NewUnrecognizedXmlElement("assembly", elementName);
					}
				});

			return record;
		}

		/// <summary>
		///   Reads a single module record from the reader.
		/// </summary>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="assemblyId">The identifier of the assembly this module belongs to.</param>
		/// <returns>The module record.</returns>
		static IModuleRecord ReadModuleRecord(XmlReader reader, int assemblyId) {
			Contract.Requires(reader != null);
			Contract.Ensures(Contract.Result<IModuleRecord>() != null);
			Contract.Assert(assemblyId > 0);

			var moduleRecord = reader.ReadElement(
				"module",
				bag => new ModuleRecord(int.Parse((string)bag["id"]), assemblyId, (string)bag["name"]),
				(rdr, elementName, moduleRec)=> {
					switch (elementName) {
						case "sourceFiles":
							// add source files
							var sourceFileRecords= rdr.ReadElementList(r => ReadSourceFileRecord(r, moduleRec.Id));
							moduleRec.LinkSourceFiles(sourceFileRecords);
							break;
						case "types":
							// add types
							var typeRecords= rdr.ReadElementList(r => ReadTypeRecord(r, moduleRec.Id));
							moduleRec.LinkTypes(typeRecords);
							break;
						default:
							throw ExceptionHelper.NewUnrecognizedXmlElement("module", elementName);
					}
				});

			return moduleRecord;
		}

		/// <summary>
		///   Reads a single source file record from the reader.
		/// </summary>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="moduleId">The ID of the module that the source file belongs to</param>
		/// <returns>The source file record.</returns>
		static ISourceFileRecord ReadSourceFileRecord(XmlReader reader, int moduleId) {
			Contract.Requires(reader != null);
			Contract.Ensures(Contract.Result<ISourceFileRecord>() != null);
			Contract.Assert(moduleId > 0);

			// Source file Ids are kept from the file because method sourceFileIds and point
			// sourceFileId refer to them by value.
			var record = reader.ReadElement(
				"sourceFile",
				bag => new SourceFileRecord(
					id:                  ((string)bag["id"]).ParseStorageString(),
					moduleId:            moduleId,
					uri:                 (string)bag["uri"],
					hash:                (string)bag["hash"],
					hashAlgorithm:       (string)bag["hashAlgorithm"],
					sourceLanguage:      (string)bag["language"]
				)
			);

			return record;
		}

		/// <summary>
		///   Reads a single type record from the reader.
		/// </summary>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="moduleId">The ID of the module that the type belongs to</param>
		/// <returns>The type record.</returns>
		static ITypeRecord ReadTypeRecord(XmlReader reader, int moduleId) {
			Contract.Requires(reader != null);
			Contract.Requires(moduleId > 0);
			Contract.Ensures(Contract.Result<ITypeRecord>() != null);

			// Type Ids are not written, so a new Id is generated on each read. Methods are
			// parented with this new Id.
			var typeRecord = reader.ReadElement(
				"type",
				bag => new TypeRecord(
					id:                 UniqueIdGenerator.NextId(typeof(TypeRecord)),
					moduleId:           moduleId,
					signature:          (string)bag["signature"]
				),
				(rdr, elementName, typeRec) => {
					switch (elementName) {
						case "methods":
							var methodRecords= rdr.ReadElementList(r => ReadMethodRecord(r, typeRec.Id));
							typeRec.LinkMethods(methodRecords);
							break;
						case CustomAttributes:
							typeRec.AddCustomAttributes(ReadCustomAttributeList(rdr));
							break;
						case GenericArguments:
							typeRec.AddGenericArguments(ReadGenericArgumentList(rdr));
							break;
						default:
							throw ExceptionHelper.NewUnrecognizedXmlElement("type", elementName);
					}
				}
			);

			return typeRecord;
		}

		/// <summary>
		///   Reads a single event record from the reader.
		/// </summary>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="typeId">The ID of the type that the field belongs to</param>
		/// <returns>The event record.</returns>
		static IEventRecord ReadEventRecord(XmlReader reader, int typeId) {
			Contract.Requires(reader != null);
			Contract.Requires(typeId > 0);
			Contract.Ensures(Contract.Result<IEventRecord>() != null);

			var eventRecord = reader.ReadElement(
				"event",
				bag => {
					// A list such as "4;;7" yields two Ids and an empty string yields none. The
					// attribute is read without a ContainsKey check.
					var others= ((string)bag["others"]).SplitAndRemoveEmpty(';').Select(str => str.ParseStorageString()).ToArray();
					return new EventRecord(
						id:                 UniqueIdGenerator.NextId(typeof(EventRecord)),
						typeId:             typeId,
						signature:          (string)bag["signature"],
						addMethodId:        bag.ContainsKey("add") ? ((string)bag["add"]).ParseStorageString() : (int?)null,
						removeMethodId:     bag.ContainsKey("remove") ? ((string)bag["remove"]).ParseStorageString() : (int?)null,
						fireMethodId:       bag.ContainsKey("fire") ? ((string)bag["fire"]).ParseStorageString() : (int?)null,
						otherMethodIds:     others
					);
				},
				(rdr, elementName, evntRec)=> {
					// There is no default branch, unlike the type and module readers, so other
					// element names raise no exception here.
					switch (elementName) {
						case CustomAttributes:
							evntRec.AddCustomAttributes(ReadCustomAttributeList(rdr));
							break;
					}
				});

			return eventRecord;
		}

		/// <summary>
		///   Reads a single method record from the reader.
		/// </summary>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="typeId">The ID of the type that the method belongs to</param>
		/// <returns>The method record.</returns>
		static IMethodRecord ReadMethodRecord(XmlReader reader, int typeId) {
			Contract.Requires(reader != null);
			Contract.Requires(typeId > 0);
			Contract.Ensures(Contract.Result<IMethodRecord>() != null);

			var methodRecord = reader.ReadElement(
				"method",
				bag => {
					// The writer omits sourceFileIds when the list is empty, so a missing
					// attribute means no source files.
					var sourceFileIdStr = (bag.ContainsKey("sourceFileIds") ? (string)bag["sourceFileIds"] : string.Empty);
					var sourceFileIds= sourceFileIdStr.SplitAndRemoveEmpty(';').Select(str => str.ParseStorageString()).ToArray();
					// The hash and its algorithm are written only for methods registered with body
					// bytes. Otherwise they fall back to empty and "Unknown".
					var hash = (bag.ContainsKey("hash") ? (string)bag["hash"] : string.Empty);
					var hashAlg = (bag.ContainsKey("hashAlgorithm") ? (string)bag["hashAlgorithm"] : "Unknown");
					// Method Ids are kept from the file because points, LookupSourceFile and
					// accessor references find methods by Id.
					return new MethodRecord(
						id:              ((string)bag["id"]).ParseStorageString(),
						typeId:          typeId,
						signature:       (string)bag["signature"],
						hash:            hash,
						hashAlgorithm:  HashAlgorithm.FromString(hashAlg),
						sourceFileIds:   sourceFileIds
					);
				},
				(rdr, elementName, methRec)=> {
					switch (elementName) {
						case "points":
							// add points
							var pointRecords= reader.ReadElementList(r => ReadPointRecord(r, methRec.Id));
							methRec.LinkPoints(pointRecords);
							break;
						case CustomAttributes:
							methRec.AddCustomAttributes(ReadCustomAttributeList(rdr));
							break;
						case GenericArguments:
							methRec.AddGenericArguments(ReadGenericArgumentList(rdr));
							break;
					}
				});

			return methodRecord;
		}

		/// <summary>
		///   Reads a single point record from the reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="methodId">The ID of the encompassing code element.</param>
		/// <returns>The point record.</returns>
		static IPointRecord ReadPointRecord(XmlReader reader, int methodId) {
			Contract.Requires(reader != null);
			Contract.Requires(methodId > 0);
			Contract.Ensures(Contract.Result<IPointRecord>() != null);

			// Location attributes are absent for points written without a source file, and they
			// come back as null.
			var pointRecord = reader.ReadElement(
				"point",
				bag => new PointRecord(
					id:               ((string)bag["id"]).ParseStorageString(),
					methodId:         methodId,
					sourceFileId:     bag.ContainsKey("sourceFileId") ? ((string)bag["sourceFileId"]).ParseStorageString() : (int?)null,
					startLine:        bag.ContainsKey("startLine")    ? ((string)bag["startLine"]).ParseStorageString()    : (int?)null,
					startColumn:      bag.ContainsKey("startColumn")  ? ((string)bag["startColumn"]).ParseStorageString()  : (int?)null,
					endLine:          bag.ContainsKey("endLine")      ? ((string)bag["endLine"]).ParseStorageString()      : (int?)null,
					endColumn:        bag.ContainsKey("endColumn")    ? ((string)bag["endColumn"]).ParseStorageString()    : (int?)null
				),
				(rdr, elementName, pointRec)=> {
				});

			return pointRecord;
		}

		/// <summary>
		///   Reads a single <see cref="IPropertyRecord"/> from the reader.
		/// </summary>
		/// <param name="reader">The reader to read from.</param>
		/// <param name="typeId">The parent <see cref="ITypeRecord.Id"/></param>
		/// <returns>The property record.</returns>
		static IPropertyRecord ReadPropertyRecord(XmlReader reader, int typeId) {
			Contract.Requires(reader != null);
			Contract.Requires(typeId > 0);
			Contract.Ensures(Contract.Result<IPropertyRecord>() != null);

			var propertyRecord = reader.ReadElement(
				"property",
				bag => {
					// As with events, "others" is always expected, and an empty value gives an
					// empty array.
					var others= ((string)bag["others"]).SplitAndRemoveEmpty(';').Select(str => str.ParseStorageString()).ToArray();
					return new PropertyRecord(
						id:                 UniqueIdGenerator.NextId(typeof(PropertyRecord)),
						typeId:             typeId,
						signature:          (string)bag["signature"],
						getMethodId:        bag.ContainsKey("get") ? ((string)bag["get"]).ParseStorageString() : (int?)null,
						setMethodId:        bag.ContainsKey("set") ? ((string)bag["set"]).ParseStorageString() : (int?)null,
						otherMethodIds:     others
					);
				},
				(rdr, elementName, propRec) => {
					switch (elementName) {
						case CustomAttributes:
							propRec.AddCustomAttributes(ReadCustomAttributeList(rdr));
							break;
					}
				});

			return propertyRecord;
		}

		/// <summary>
		///   Reads a single custom attribute list.
		/// </summary>
		/// <param name="reader">The reader to read from.</param>
		/// <returns>A collection of strings with each custom attribute.</returns>
		static IList<string> ReadCustomAttributeList(XmlReader reader) {
			Contract.Requires(reader != null);

			// Every child of the list must be a customAttribute element.
			var customAttributes = reader.ReadElementList(r => r.ReadElementString(CustomAttribute));
			return customAttributes;
		}

		/// <summary>
		///   Reads a single string list of generic arguments.
		/// </summary>
		/// <param name="reader">The reader to read from.</param>
		/// <returns>A collection of strings with each generic argument.</returns>
		static IList<string> ReadGenericArgumentList(XmlReader reader) {
			Contract.Requires(reader != null);

			var genericArguments = reader.ReadElementList(r => r.ReadElementString(GenericArgument));
			return genericArguments;
		}

		/// <summary>
		///   Writes the instrumentation data to the specified <paramref name="toFile"/>
		///   using XML.
		/// </summary>
		/// <param name="toFile">The path of the file to write to.</param>
		/// <param name="data">The data to be written.</param>
		/// <exception cref="ArgumentNullException">
		///   Either <paramref name="toFile"/> or <paramref name="data"/> is
		///   <see langword="null"/>.
		/// </exception>
		/// <exception cref="IOException">
		///   <paramref name="toFile"/> is in use
		/// </exception>
		/// <exception cref="SecurityException">
		///   The caller does not have the required permission to create or access <paramref name="toFile"/>.
		/// </exception>
		/// <exception cref="UnauthorizedAccessException">
		///   The caller does not have the required permission to create or access <paramref name="toFile"/>.
		/// </exception>
		public static ErrorTuple Write(FilePath toFile, IInstrumentationData data) {
			Contract.Requires(toFile != null);
			Contract.Requires(data != null);

			return (ExceptionHelper.WrapFileOperation(()=> {
				var settings = new XmlWriterSettings {
					CloseOutput=        true,
					Indent=             true,
					IndentChars=        " ",
					OmitXmlDeclaration= false,
					CheckCharacters=    true
				};

				// Creates the parent directory first so XmlWriter.Create does not fail on a
				// missing folder.
				if(!DirectoryStub.Exists(toFile.ParentDirectory))
					DirectoryStub.CreateDirectory(toFile.ParentDirectory);

				using(var writer= XmlWriter.Create(toFile, settings)) {
					Write(writer, data);
				}
			}));
		}

		/// <summary>
		///   Writes the instrumentation data to a string using XML.
		/// </summary>
		/// <param name="value">The variable to store the resulting string in.</param>
		/// <param name="data">The data to be written.</param>
		/// <returns>
		///   The possible error that occurred.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///   <paramref name="data"/> is <see langword="null"/>.
		/// </exception>
		public static ErrorTuple WriteAsString(out string value, IInstrumentationData data) {
			Contract.Requires(data != null);
			var xml = string.Empty;
			var error = ExceptionHelper.WrapFileOperation(()=> {
				// CloseOutput is false so that disposing the writer leaves the MemoryStream open
				// to be read back. Omitting the declaration makes the string start at the root
				// element.
				var settings = new XmlWriterSettings {
					CloseOutput=        false,
					Indent=             false,
					OmitXmlDeclaration= true,
					CheckCharacters=    true
				};

				using(var destStream= new MemoryStream()) {
					// write data to a memory stream
					using(var writer= XmlWriter.Create(destStream, settings)) {
						Write(writer, data);
					}

					// read the memory stream data back out to the string
					destStream.Position= 0;
					using(var reader = new StreamReader(destStream)) {
						xml = reader.ReadToEnd();
					}
				}
			});
			// If the operation fails, value is the empty string rather than null.
			value = xml;

			return error;
		}

		/// <summary>
		///   Write an assembly record to an XML file.
		/// </summary>
		/// <param name="writer">The writer to write with.</param>
		/// <param name="record">The <see cref="IAssemblyRecord"/> to write.</param>
		/// <exception cref="ArgumentNullException">
		///   Either <paramref name="writer"/> or <paramref name="record"/> is
		///   <see langword="null"/>.
		/// </exception>
		static void WriteAssemblyRecord(XmlWriter writer, IAssemblyRecord record) {
			Contract.Requires(writer != null);
			Contract.Requires(record != null);

			// No id attribute is written. ReadAssemblyRecord assigns a new Id on every read.
			writer.WriteStartElement("assembly");

			// id isn't written, technically speaking
			writer.WriteAttributeString("preInstrumentedHash", record.PreInstrumentedHash);
			writer.WriteAttributeString("preInstrumentedHashAlgorithm",  record.PreInstrumentedHashAlgorithm.ToString());
			writer.WriteAttributeString("identity", record.Signature);

			// write only non-empty modules
			var modules = record.Modules.Where(m => m.Types.IsNotEmpty() || m.SourceFiles.IsNotEmpty());
			writer.WriteElementList(modules, "modules", WriteModuleRecord);

			writer.WriteEndElement();
		}

		/// <summary>
		///   Write <see cref="ISourceFileRecord"/> to an XML file.
		/// </summary>
		/// <param name="writer">The writer to write with.</param>
		/// <param name="record">The <see cref="ISourceFileRecord"/> to write.</param>
		/// <exception cref="ArgumentNullException">
		///   Either <paramref name="writer"/> or <paramref name="record"/> is
		///   <see langword="null"/>.
		/// </exception>
		static void WriteSourceFileRecord(XmlWriter writer, ISourceFileRecord record) {
			Contract.Requires(writer != null);
			Contract.Requires(record != null);

			writer.WriteStartElement("sourceFile");
			// Written because methods and points refer to source files by this Id.
			writer.WriteAttributeString("id",            record.Id.ToStorageString());
			writer.WriteAttributeString("uri",           record.Signature);
			writer.WriteAttributeString("hash",          record.Hash);
			writer.WriteAttributeString("hashAlgorithm", record.HashAlgorithm);
			writer.WriteAttributeString("language",      record.SourceLanguage);
			writer.WriteEndElement();
		}

		/// <summary>
		///   Write an <see cref="ITypeRecord"/> to an XML file
		/// </summary>
		/// <param name="writer">The writer to write with.</param>
		/// <param name="record">The <see cref="ITypeRecord"/> to write.</param>
		/// <exception cref="ArgumentNullException">
		///   Either <paramref name="writer"/> or <paramref name="record"/> is
		///   <see langword="null"/>.
		/// </exception>
		static void WriteTypeRecord(XmlWriter writer, ITypeRecord record) {
			Contract.Requires(writer != null);
			Contract.Requires(record != null);

			// No id attribute is written, and ReadTypeRecord generates a new one.
			writer.WriteStartElement("type");
			writer.WriteAttributeString("signature", record.Signature);
			WriteCustomAttributeList(writer, record.CustomAttributes);
			WriteGenericArgumentList(writer, record.GenericArguments);

			writer.WriteElementList(record.Methods, "methods", WriteMethodRecord);

			writer.WriteEndElement();
		}

		/// <summary>
		///   Write an <see cref="IEventRecord"/> to an XML file
		/// </summary>
		/// <param name="writer">The writer to write with.</param>
		/// <param name="record">The <see cref="IEventRecord"/> to write.</param>
		/// <exception cref="ArgumentNullException">
		///   Either <paramref name="writer"/> or <paramref name="record"/> is
		///   <see langword="null"/>.
		/// </exception>
		static void WriteEventRecord(XmlWriter writer, IEventRecord record) {
			Contract.Requires(writer != null);
			Contract.Requires(record != null);

			writer.WriteStartElement("event");
			writer.WriteAttributeString("signature", record.Signature);

			if(record.AddMethodId.HasValue)
				writer.WriteAttributeString("add", record.AddMethodId.Value.ToStorageString());

			if(record.RemoveMethodId.HasValue)
				writer.WriteAttributeString("remove", record.RemoveMethodId.Value.ToStorageString());

			if(record.FireMethodId.HasValue)
				writer.WriteAttributeString("fire", record.FireMethodId.Value.ToStorageString());

			// Always written, even when empty, because the reader indexes "others" without
			// checking that it exists.
			var others = string.Join(";", record.OtherMethodIds.Select(id => id.ToStorageString()).ToArray());
			writer.WriteAttributeString("others", others);
			WriteCustomAttributeList(writer, record.CustomAttributes);

			writer.WriteEndElement();
		}

		/// <summary>
		///   Write an <see cref="IMethodRecord"/> to an XML file
		/// </summary>
		/// <param name="writer">The writer to write with.</param>
		/// <param name="record">The <see cref="IMethodRecord"/> to write.</param>
		/// <exception cref="ArgumentNullException">
		///   Either <paramref name="writer"/> or <paramref name="record"/> is
		///   <see langword="null"/>.
		/// </exception>
		static void WriteMethodRecord(XmlWriter writer, IMethodRecord record) {
			Contract.Requires(writer != null);
			Contract.Requires(record != null);

			writer.WriteStartElement("method");
			writer.WriteAttributeString("id", record.Id.ToStorageString());
			writer.WriteAttributeString("signature", record.Signature);
			// Hash and algorithm are written together or not at all. The reader defaults them to
			// empty and "Unknown".
			if (!String.IsNullOrEmpty(record.Hash)) {
				writer.WriteAttributeString("hash", record.Hash);
				writer.WriteAttributeString("hashAlgorithm", record.HashAlgorithm.ToString());
			}
			// The Ids are joined with ';'. An empty list gives an empty string, and the attribute
			// is then skipped.
			var sfIds = string.Join(";", record.SourceFileIds.Select(id => id.ToStorageString()).ToArray());
			if(!String.IsNullOrEmpty(sfIds))
				writer.WriteAttributeString("sourceFileIds", sfIds);
			WriteCustomAttributeList(writer, record.CustomAttributes);
			WriteGenericArgumentList(writer, record.GenericArguments);
			writer.WriteElementList(record.Points, "points", (wr, point)=> WritePointRecord(wr, point));

			writer.WriteEndElement();
		}

		/// <summary>
		///   Write an <see cref="IPointRecord"/> to an XML file
		/// </summary>
		/// <param name="writer">The writer to write with.</param>
		/// <param name="record">The <see cref="IPointRecord"/> to write.</param>
		/// <exception cref="ArgumentNullException">
		///   Either <paramref name="writer"/> or <paramref name="record"/> is
		///   <see langword="null"/>.
		/// </exception>
		static void WritePointRecord(XmlWriter writer, IPointRecord record) {
			Contract.Requires(writer != null);
			Contract.Requires(record != null);

			writer.WriteStartElement("point");
			writer.WriteAttributeString("id", record.Id.ToStorageString());
			// Line and column values are written only alongside a source file, and each must have
			// a value when sourceFileId does.
			if (record.SourceFileId.HasValue) {
				writer.WriteAttributeString("sourceFileId", record.SourceFileId.Value.ToStorageString());
				writer.WriteAttributeString("startLine", record.StartLine.Value.ToStorageString());
				writer.WriteAttributeString("startColumn", record.StartColumn.Value.ToStorageString());
				writer.WriteAttributeString("endLine", record.EndLine.Value.ToStorageString());
				writer.WriteAttributeString("endColumn", record.EndColumn.Value.ToStorageString());
			}
			writer.WriteEndElement();
		}

		/// <summary>
		///   Write an <see cref="IPropertyRecord"/> to an XML file
		/// </summary>
		/// <param name="writer">The writer to write with.</param>
		/// <param name="record">The <see cref="IPropertyRecord"/> to write.</param>
		/// <exception cref="ArgumentNullException">
		///   Either <paramref name="writer"/> or <paramref name="record"/> is
		///   <see langword="null"/>.
		/// </exception>
		static void WritePropertyRecord(XmlWriter writer, IPropertyRecord record) {
			Contract.Requires(writer != null);
			Contract.Requires(record != null);

			writer.WriteStartElement("property");
			writer.WriteAttributeString("signature", record.Signature);

			if(record.GetMethodId.HasValue)
				writer.WriteAttributeString("get", record.GetMethodId.Value.ToStorageString());

			if(record.SetMethodId.HasValue)
				writer.WriteAttributeString("set", record.SetMethodId.Value.ToStorageString());

			// Always written, even when empty, for the same reason as on events.
			var others = string.Join(";", record.OtherMethodIds.Select(id => id.ToStorageString()).ToArray());
			writer.WriteAttributeString("others", others);
			WriteCustomAttributeList(writer, record.CustomAttributes);

			writer.WriteEndElement();
		}

		/// <summary>
		///   Writes a collection of custom attribute strings into the writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="customAttributes">The custom attributes to write.</param>
		static void WriteCustomAttributeList(XmlWriter writer, IEnumerable<string> customAttributes) {
			writer.WriteElementList(customAttributes, CustomAttributes, (w, str) => w.WriteElementString(CustomAttribute, str));
		}

		/// <summary>
		///   Writes a collection of generic argument strings into the writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="genericArguments">The generic arguments to write.</param>
		static void WriteGenericArgumentList(XmlWriter writer, IEnumerable<string> genericArguments) {
			writer.WriteElementList(genericArguments, GenericArguments, (w, str) => w.WriteElementString(GenericArgument, str));
		}
	}
}
