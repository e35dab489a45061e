using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NetPerf.Common.Configuration
{
    /// <summary>
    /// A reflection-based XML serializer that honours a subset of the System.Xml.Serialization
    /// attributes. Lists must be generic, attributes must be built-in types, and properties of type
    /// object are rejected.
    /// </summary>
    [Obsolete("not supporting config serialization at this time")]
    public static class ConfigSerializer
    {
        #region Public Methods and Operators

        /// <summary>
        /// Deserializes the config information from the given file and deserializes it into an instance of type T.
        /// If the deserialization fails at some point, an undefined (and likely) invalid instance of type T will be thrown.
        /// </summary>
        /// <typeparam name="T">Any type, that contains []-ed attributes for deserialization. Any type
        /// implementing IList must provide metadata that specifies how its member elements are constructed
        /// (see 'preconditions' for further details). </typeparam>
        /// <param name="fromFile">An absolute path to the file that holds the serialized representation of T in XML markup.</param>
        /// <returns>A deserialized instance of type T.</returns>
        /// <exception cref="ArgumentException">Thrown if <param>fromFile</param> is a relative path or its path is empty.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <param>fromFile</param> is null.</exception>
        /// <exception cref="IOException">Thrown if opening the file fails for any reason.</exception>
        /// <exception cref="NotSupportedException">Thrown if T is an interface or abstract type.</exception>
        public static T Deserialize<T>(FilePath fromFile)
        {
            Contract.Requires(fromFile != null, "fromFile");
            Contract.Requires(!String.IsNullOrEmpty(fromFile.FullPath));
            Contract.Requires(fromFile.IsAbsolute);
            Contract.Ensures(Contract.Result<T>() != null);

            // A stream from File.OpenRead is seekable and at position 0, which meets the
            // preconditions of the stream overload.
            using (var stream = File.OpenRead(fromFile.FullPath))
            {
                return ConfigSerializer.Deserialize<T>(stream);
            }
        }

        /// <summary>
        /// Deserializes the config information from the given stream and deserializes it into an instance of type T.
        /// If the deserialization fails at some point, an undefined (and likely) invalid instance of type T will be thrown.
        /// </summary>
        /// <typeparam name="T">Any type, that contains []-ed attributes for deserialization. Any type
        /// implementing IList must provide metadata that specifies how its member elements are constructed
        /// (see 'preconditions' for further details). </typeparam>
        /// <returns>A deserialized instance of type T.</returns>
        /// <param name="dataStream">The stream to read the xml from. </param>
        /// <exception cref="ArgumentException">Thrown if <param>dataStream</param> cannot seek or is not at its start.</exception>
        /// <exception cref="ArgumentNullException">Thrown if <param>dataStream</param> is null.</exception>
        /// <exception cref="NotSupportedException">Thrown if T is an interface or abstract type.</exception>
        public static T Deserialize<T>(Stream dataStream)
        {
            Contract.Requires(dataStream != null, "dataStream");
            Contract.Requires(dataStream.CanSeek);
            Contract.Requires(dataStream.Position == 0);
            Contract.Ensures(Contract.Result<T>() != null);

            using (var reader = XmlReader.Create(dataStream, GetReaderSettings()))
            {
                // Positions the reader on the root element, whose name must match the root name
                // expected for T.
                reader.MoveToContent();

                return (T)ConfigSerializer.DeserializeItem(reader, typeof(T));
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Describes which properties should be included in this serialization process.
        /// </summary>
        /// <param name="itemType">The <see cref="Type"/> to which applies the PropertyInfo query.</param>
        /// <returns>An enumerator of type <see cref="ExPropertyInfo"/> for the properties to serialize.</returns>
        [Pure]
        private static IEnumerable<ExPropertyInfo> GetPropertyInfo(Type itemType)
        {
            Contract.Requires(itemType != null);
            var serializeIfPresent = new[] {
                typeof(XmlElementAttribute),
                typeof(XmlAttributeAttribute),
                typeof(XmlArrayAttribute),
                typeof(XmlArrayItemAttribute)
            };
            var candidates = itemType
                .GetProperties(ReflectionFlags)
                .Where(prop =>
                {
                    var hasStockGetSet = prop.CanRead && prop.CanWrite

                                         && prop.GetIndexParameters().IsEmpty();

                    var attributes = prop.GetCustomAttributes(false);

                    if (attributes.Contains(attr => attr is XmlIgnoreAttribute))
                        return false;

                    // Attribute types are compared exactly, so a subclass of one of these
                    // attributes does not count.
                    if (attributes.Any(attr => serializeIfPresent.Contains(sipAttr => attr.GetType() == sipAttr)))
                        return hasStockGetSet;

                    return hasStockGetSet && prop.GetGetMethod(true).IsPublic && prop.GetSetMethod(true).IsPublic;
                })
                .Select(prop => new ExPropertyInfo(prop));

            return candidates;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Type"/> object is one that is embedded in the core framework.
        /// Such objects can be deserialized immediately and are not considered to be 'custom classes'.
        /// </summary>
        /// <param name="typeToCheck">The <see cref="Type"/> to be checked.</param>
        /// <returns>True if the specified <see cref="Type"/>, is one that is embedded in the core framework.</returns>
        [Pure]
        private static bool IsBuiltInType(Type typeToCheck)
        {
            if (typeToCheck == null)
                throw new ArgumentNullException("typeToCheck");

            // Enums count as built-in. Nullable types and types not in BaseTypes are not built-in.
            return typeToCheck.IsEnum || BaseTypes.Any(bit => bit == typeToCheck);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Type"/> objec is a generic list or not.
        /// </summary>
        /// <param name="typeToCheck">The <see cref="Type"/> to be checked.</param>
        /// <returns>True if the given <see cref="Type"/> is determined to derive from <see cref="System.Collections.IList"/>.</returns>
        [Pure]
        internal static bool IsGenericList(Type typeToCheck)
        {
            if (typeToCheck == null)
                throw new ArgumentNullException("typeToCheck");

            // True for a generic type that implements the non-generic IList. For example,
            // List<int> is true but Dictionary<string, int> is false, and an interface type such
            // as IList<int> is false.
            return typeToCheck.IsGenericType
                   && typeToCheck
                       .FindInterfaces((currentType, criteria) => currentType == (Type)criteria,
                           typeof(IList)).IsNotEmpty();
        }

        /// <summary>
        /// From a given list type, retrieves the XML child node name for its elements.
        /// </summary>
        /// <param name="listType">The <see cref="Type"/> of the list to be checked.</param>
        /// <returns>The XML tag name of the child element.</returns>
        [Pure]
        internal static string GetGenericListChildNodeName(Type listType)
        {
            // Uses the first generic argument. For example, List<Foo> gives the child name "Foo".
            return GetDefaultNodeName(
                listType.GetGenericArguments()[0]);
        }

        /// <summary> 
        /// Extracts the item name to use from the specified type / name pair.
        /// Used for root names of the custom object instances.   
        /// </summary>
        /// <param name="itemType">The type.</param>
        /// <param name="itemName">Name of the item.</param>
        /// <returns>Root name for the item.</returns>
        [Pure]
        private static string GetItemRootName(Type itemType, string itemName)
        {
            // An explicit name wins. Next comes the first non-blank XmlRoot ElementName, and last
            // the default node name.
            if (itemName.IsNullOrWhitespace())
            {
                var customName = itemType.GetCustomAttributes(typeof(XmlRootAttribute), false);

                return customName.Select(attr => ((XmlRootAttribute)attr).ElementName)
                    .Where(elemName => !elemName.IsNullOrWhitespace())
                    .DefaultIfEmpty(ConfigSerializer.GetDefaultNodeName(itemType)).First();
            }

            return itemName;
        }

        /// <summary>
        /// Gets the default name of the node to use for a given custom type.
        /// </summary>
        /// <param name="forType">The <see cref="Type"/> of the custom type.</param>
        /// <returns>An XML node name to use for the element.</returns>
        [Pure]
        internal static string GetDefaultNodeName(Type forType)
        {
            // For example, List<Foo> gives "ListOfFoo". A generic element type uses its raw Name,
            // so List<List<int>> would give "ListOfList`1".
            if (IsGenericList(forType))
                return "ListOf" + forType.GetGenericArguments()[0].Name;

            return forType.Name;
        }

        /// <summary>
        /// Gets the <see cref="XmlReaderSettings"/> to use during deserialization.
        /// </summary>
        /// <returns>An <see cref="XmlReaderSettings"/> object.</returns>
        private static XmlReaderSettings GetReaderSettings()
        {
            return new XmlReaderSettings
            {
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true,
            };
        }

        /// <summary>
        /// Deserializes the current element into an object of the given type.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> object from which to read.</param>
        /// <param name="itemType">The <see cref="Type"/> of the object to deserialize.</param>
        /// <param name="itemName">Name of the element to read; if empty, the root name of the type is used.</param>
        /// <returns>The deserialized object.</returns>
        /// <exception cref="NotSupportedException">Thrown if the specified type is an interface, abstract or an array.</exception>
        private static object DeserializeItem(XmlReader reader, Type itemType, string itemName = null)
        {
            Contract.Requires(reader != null, "reader");
            Contract.Requires(!reader.EOF);
            Contract.Requires(!itemType.IsInterface, "Deserialization of interfaces is not supoprted");
            Contract.Requires(!itemType.IsAbstract, "Deserialization of abstract classes is not supported");
            Contract.Requires(!itemType.IsArray, "Deserialization of arrays is not supported.");
            Contract.Ensures(Contract.Result<object>() != null);

            // The name is resolved before dispatch so list items can pass the list's child name
            // and override the type's root name.
            itemName = GetItemRootName(itemType, itemName);

            if (IsBuiltInType(itemType))
            {
                return DeserializeBuiltInType(reader, itemType, itemName);
            }

            if (IsGenericList(itemType))
            {
                return DeserializeGenericList(reader, itemType, itemName, GetGenericListChildNodeName(itemType));
            }

            return DeserializeCustomClass(reader, itemType, itemName);
        }

        private static object DeserializeGenericList(XmlReader reader, Type itemType, string listName,
                                                     string listItemName)
        {
            Contract.Requires(reader != null, "reader");
            Contract.Requires(!reader.EOF);
            Contract.Requires(itemType != null, "itemType");
            Contract.Requires(!String.IsNullOrEmpty(listName));
            Contract.Requires(!String.IsNullOrEmpty(listItemName));

            Contract.Requires(itemType.GetGenericArguments()[0] != typeof(object),
                "Cannot deserialize IList<object>");
            Contract.Requires(!IsGenericList(itemType.GetGenericArguments()[0]),
                "Cannot deserialize lists of lists.");

            Type elementType = itemType.GetGenericArguments()[0];
            string elementName = reader.LocalName;
            Contract.Assert(elementName == listName);

            // Must be captured before ReadStartElement, which moves the reader off the start tag.
            var wasEmpty = reader.IsEmptyElement;
            reader.ReadStartElement(elementName);

            // The list is built through its parameterless constructor, so the list type must have
            // one.
            var lst = (IList)GetDefaultValueFor(itemType);

            if (wasEmpty)
            {
                return lst;
            }

            for (; reader.IsWithinElement(elementName); )
            {
                // Only children named after the element type are read; any other child is skipped.
                if (reader.LocalName == listItemName)
                {
                    var listItem = DeserializeItem(reader, elementType, reader.LocalName);

                    lst.Add(listItem);
                }
                else
                {
                    reader.Skip();
                }
            }

            // The end tag is consumed only when the reader is on it, so it is not read twice.
            if (reader.IsEndElement(elementName))
                reader.ReadEndElement();

            return lst;
        }

        /// <summary>
        /// Deserializes built-in types.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> object from which to read.</param>
        /// <param name="itemType">The built-in type to deserialize.</param>
        /// <param name="itemName">Name of the element from which to read the built-in type.</param>
        /// <returns>The deserialized built-in type.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the specified reader is null.</exception>
        /// <exception cref="ArgumentException">Thrown if the specified reader is at EOF.</exception>
        /// <exception cref="ArgumentNullException">If the specified built-in type is null.</exception>
        /// <exception cref="ArgumentException">Thrown if the specified element name is null or empty.</exception>
        /// <exception cref="InvalidOperationException">Thrown if the specified type is not a built-in type.</exception>
        private static object DeserializeBuiltInType(XmlReader reader, Type itemType, string itemName,
            bool isAttribute = false)
        {
            Contract.Requires(reader != null, "reader");
            Contract.Requires(!reader.EOF);
            Contract.Requires(itemType != null, "itemType");
            Contract.Requires(!String.IsNullOrEmpty(itemName));

            // In attribute mode the reader sits on the attribute and is not advanced. In element
            // mode the whole element is consumed, so it must contain only text.
            var elemText = isAttribute ? reader.Value : reader.ReadElementString(itemName);

            // Numbers are parsed with the invariant culture to match WriteBuiltInType. For
            // example, "1.5" parses as one and a half whatever the machine's locale.
            if (itemType == typeof(short))
                return Int16.Parse(elemText, CultureInfo.InvariantCulture);
            if (itemType == typeof(ushort))
                return UInt16.Parse(elemText, CultureInfo.InvariantCulture);
            if (itemType == typeof(int))
                return Int32.Parse(elemText, CultureInfo.InvariantCulture);
            if (itemType == typeof(uint))
                return UInt32.Parse(elemText, CultureInfo.InvariantCulture);
            if (itemType == typeof(long))
                return Int64.Parse(elemText, CultureInfo.InvariantCulture);
            if (itemType == typeof(ulong))
                return UInt64.Parse(elemText, CultureInfo.InvariantCulture);
            if (itemType == typeof(byte))
                return Byte.Parse(elemText, CultureInfo.InvariantCulture);
            if (itemType == typeof(sbyte))
                return SByte.Parse(elemText, CultureInfo.InvariantCulture);
            if (itemType == typeof(decimal))
                return Decimal.Parse(elemText, CultureInfo.InvariantCulture);
            if (itemType == typeof(double))
                return Double.Parse(elemText, CultureInfo.InvariantCulture);
            if (itemType == typeof(Single))
                return Single.Parse(elemText, CultureInfo.InvariantCulture);
            if (itemType == typeof(String))
                return elemText;
            // Boolean.Parse ignores case, so both "True" as written by this class and "true" are
            // accepted.
            if (itemType == typeof(Boolean))
                return Boolean.Parse(elemText);
            if (itemType == typeof(Char))
                return Char.Parse(elemText);
            // Enum.Parse here is case-sensitive and accepts a member name or a numeric value.
            if (itemType.IsEnum)
                return Enum.Parse(itemType, elemText);

            // Reached only if this list and IsBuiltInType disagree. Every type in BaseTypes must
            // keep a branch above.
            throw new InvalidOperationException(string.Format("The type '{0}' is not one of the built-in types.", itemType.FullName));
        }

        /// <summary>
        /// Desrializes the given type-element pair.
        /// </summary>
        /// <param name="reader">An <see cref="XmlReader"/> object from which to read the element from.</param>
        /// <param name="itemType">The <see cref="Type"/> of the element to be constructed from the current element.</param>
        /// <param name="itemName">The name of the element to read.</param>
        /// <returns>The deserialized element.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the specified reader is null.</exception>
        /// <exception cref="ArgumentException">Thrown if the specified reader is at EOF.</exception>
        /// <exception cref="ArgumentNullException">Thrown if the specified itemType is null.</exception>
        /// <exception cref="ArgumentException">Thrown if the specified itemName is null or empty.</exception>
        private static object DeserializeCustomClass(XmlReader reader, Type itemType, string itemName)
        {
            Contract.Requires(reader != null, "reader");
            Contract.Requires(!reader.EOF);
            Contract.Requires(itemType != null, "itemType");
            Contract.Requires(!itemType.IsArray, "!itemType.IsArray");
            Contract.Requires(!itemType.IsInterface, "!itemType.IsInterface");
            Contract.Requires(!itemType.IsAbstract, "!itemType.IsAbstract");
            Contract.Requires(itemType != typeof(object), "itemType != typeof(object)");
            Contract.Requires(itemType.IsGenericType || (!itemType.IsGenericType && !itemType.Implements<IList>()),
                "Cannot deserialize non-generic lists");
            Contract.Requires(!String.IsNullOrEmpty(itemName));

            var elementName = reader.LocalName;
            Contract.Assert(elementName == itemName);

            // For types marked ConstructWithFactory the result is a PropertyBag. Values are
            // collected by property name and the object is built only at the end.
            var result = ConfigSerializer.GetDefaultValueFor(itemType);
            var bag = result as PropertyBag;
            var isBagging = bag != null;
            // Captured before the reader moves through the attributes and the start tag.
            var isEmptyElement = reader.IsEmptyElement;

            var properties = GetPropertyInfo(itemType);

            var attributes = properties.Where(prop => prop.IsAttribute).ToList();
            var elements = properties.Where(prop => !prop.IsAttribute).ToList();

            if (attributes.Any(attr => attr.Info.PropertyType == typeof(object)))
            {
                throw new InvalidOperationException("Cannot deserialize attributes of type 'object'.");
            }

            if (attributes.Any(attr => !IsBuiltInType(attr.Info.PropertyType)))
            {
                throw new InvalidOperationException("Cannot deserialize attributes that are not of a built-in type.");
            }

            if (elements.Any(pi => pi.Info.PropertyType == typeof(object)))
            {
                throw new InvalidOperationException("Cannot deserialize child elements of type 'object'.");
            }

            // Attributes with no matching property are ignored.
            while (reader.MoveToNextAttribute())
            {
                var current = attributes
                    .Where(attr => attr.XmlName == reader.LocalName)
                    .FirstOrDefault();

                if (current != null)
                {
                    var obj = DeserializeBuiltInType(reader, current.Info.PropertyType, current.XmlName, true);

                    if (isBagging)
                        bag[current.Info.Name] = obj;
                    else
                        current.Info.SetValue(result, obj, null);
                }
            } // while (reader.MoveToNextAttribute)

            // ReadStartElement moves the reader from the last attribute back to the element before
            // reading its start tag.
            reader.ReadStartElement(elementName);

            if (isEmptyElement)
            {
                if (isBagging)
                    result = ConfigSerializer.ConstructItemFromBag(bag, itemType);

                return result;
            }

            while (reader.IsWithinElement(elementName))
            {
                // When two properties map to the same XML name, only the first one receives the
                // value.
                var current = elements.Where(elem => elem.XmlName == reader.LocalName).FirstOrDefault();

                if (current != null)
                {
                    var type = current.Info.PropertyType;
                    var obj = IsBuiltInType(type) ? DeserializeBuiltInType(reader, type, current.XmlName) :
                                          IsGenericList(type) ? DeserializeGenericList(reader, type, current.XmlName, current.XmlChildName) :
                                                                DeserializeCustomClass(reader, type, current.XmlName);
                    if (isBagging)
                        bag[current.Info.Name] = obj;
                    else
                        current.Info.SetValue(result, obj, null);
                }
                else // nothing found, skip over the unknown element
                {
                    // Unknown child elements are skipped, so extra content in the file does not
                    // fail the read.
                    reader.Skip();
                }
            } // while reader.IsWithinElement

            if (reader.IsEndElement(elementName))
                reader.ReadEndElement();

            if (isBagging)
                result = ConfigSerializer.ConstructItemFromBag(bag, itemType);

            return result;
        }

        /// <summary>
        /// MethodArguments is a comma-separated list of property names. For example, "Width,
        /// Height" gives ["Width", "Height"]. Their property types select the overload, and their
        /// bag values are passed in that order. The factory must be public and static, on
        /// FactoryType or, if that is null, on the type itself.
        /// </summary>
        private static object ConstructItemFromBag(PropertyBag bag, Type itemToConstruct)
        {
            Contract.Requires(bag != null, "bag");
            Contract.Requires(itemToConstruct != null, "itemToConstruct");
            Contract.Ensures(Contract.Result<object>() != null);

            var attribs = itemToConstruct.GetCustomAttributes(typeof(ConstructWithFactoryAttribute), false);

            if (attribs.IsEmpty())
            {
                throw new InvalidOperationException("The type '" + itemToConstruct.ToString()
                    + "' which is constructed with a factory method, is missing the required 'ConstructWithFactry' attribute.");
            }

            var factoryAttr = (ConstructWithFactoryAttribute)attribs.First();
            var factoryType = factoryAttr.FactoryType ?? itemToConstruct;
            var names = factoryAttr.MethodArguments.IsNullOrWhitespace()
                          ? new List<string>()
                          : factoryAttr.MethodArguments.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                              .Select(i => i.Trim()).ToList();
            // Each listed name must be a public instance property of the constructed type.
            var argTypes = names.Select(name => itemToConstruct.GetProperty(name, ReflectionFlags).PropertyType);
            var flags = BindingFlags.Public
                        | BindingFlags.Static
                        | BindingFlags.FlattenHierarchy;

            var factory = factoryType.GetMethod(factoryAttr.MethodName, flags, null, argTypes.ToArray(), null);
            if (factory == null)
            {
                throw new InvalidOperationException(string.Format(
                    "Cannot find a static factory method '{0}' on type '{1}', taking arguments '{2}' "
                    , factoryAttr.MethodName, factoryType.ToString(), factoryAttr.MethodArguments));
            }

            var args = names.Select(name => bag[name]);
            // The target argument is ignored for a static method.
            var result = factory.Invoke(factoryType, args.ToArray());

            // Bag values that were not factory arguments are assigned through property setters
            // after construction.
            foreach (var item in bag)
            {
                if (names.DoesNotContain(name => name == item.Key))
                {
                    var prop = itemToConstruct.GetProperty(item.Key, ReflectionFlags);

                    prop.SetValue(result, item.Value, null);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the default value of the specified type. If the type represents a custom class or struct,
        /// the value is what would the compiled code produce when '= new T()' was used as a field initializer.
        /// </summary>
        /// <param name="itemType">The <see cref="Type"/> of the object whose default value to retrieve.</param>
        /// <returns>The default value for the specified type.</returns>
        private static object GetDefaultValueFor(Type itemType)
        {
            // The factory attribute is checked first, so a type with it gets a PropertyBag even if
            // it also has a parameterless constructor.
            if (itemType.GetCustomAttributes(typeof(ConstructWithFactoryAttribute), false).IsNotEmpty())
                return new PropertyBag();

            var defaultCtor = itemType.GetConstructor(Type.EmptyTypes);
            // Lists and most classes are created here.
            if (defaultCtor != null) return defaultCtor.Invoke(null);

            if (itemType == typeof(short)) return default(short);
            if (itemType == typeof(ushort)) return default(ushort);
            if (itemType == typeof(int)) return default(int);
            if (itemType == typeof(uint)) return default(uint);
            if (itemType == typeof(long)) return default(long);
            if (itemType == typeof(ulong)) return default(ulong);
            if (itemType == typeof(byte)) return default(byte);
            if (itemType == typeof(sbyte)) return default(sbyte);
            if (itemType == typeof(decimal)) return default(decimal);
            if (itemType == typeof(double)) return default(double);
            if (itemType == typeof(float)) return default(float);
            if (itemType == typeof(string)) return null;
            if (itemType == typeof(char)) return default(char);
            if (itemType == typeof(bool)) return default(bool);
            // Structs that are not listed above are created with all fields set to their defaults.
            if (itemType.IsValueType) return Activator.CreateInstance(itemType);

            throw new NotSupportedException("Unable to create a default object of type '"
                + itemType.ToString() + "'. Probably missing a default constructor.");
        }

        /// <summary>
        /// Gets the <see cref="XmlWriterSettings"/> to use during serialization.
        /// </summary>
        /// <returns>An <see cref="XmlWriterSettings"/> object.</returns>
        private static XmlWriterSettings GetWriterSettings()
        {
            // The XML declaration is omitted.
            return new XmlWriterSettings
            {
                Indent = true,
                IndentChars = " ",
                OmitXmlDeclaration = true
            };
        }


        /// <summary>
        /// Serializes the given item to the specified file path.
        /// </summary>
        /// <param name="item">The item which to serialize.</param>
        /// <param name="toFile">The <see cref="FilePath"/> to which writes the xml markup.</param>
        /// <exception cref="ArgumentNullException">Thrown if the specified item is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown if the specified toFile is null.</exception>
        /// <exception cref="ArgumentException">Thrown if the specified toFile is a relative path.</exception>
        public static void Serialize(object item, FilePath toFile)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (toFile == null) throw new ArgumentNullException("toFile");
            if (toFile.IsRelative) throw new ArgumentException("Must be an absolute path", "toFile");

            // An existing file is truncated so no bytes from a longer previous version remain
            // after the new content.
            var mode = FileStub.Exists(toFile.FullPath) ? FileMode.Truncate : FileMode.CreateNew;

            using (var dataStream = FileStub.Open(toFile.FullPath, mode, FileAccess.Write, FileShare.Write))
            {
                ConfigSerializer.Serialize(item, dataStream);
            }
        }

        /// <summary>
        /// Serializes the given item to the specified stream.
        /// </summary>
        /// <param name="item">The item which to serialize.</param>
        /// <param name="dataStream">The stream to which to write the serialized markup.</param>
        /// <exception cref="ArgumentNullException">Thrown if the specified item is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown if the specified dataStream is null.</exception>
        public static void Serialize(object item, Stream dataStream)
        {
            if (item == null) throw new ArgumentNullException("item");
            if (dataStream == null) throw new ArgumentNullException("dataStream");

            using (var writer = XmlWriter.Create(dataStream, GetWriterSettings()))
            {
                ConfigSerializer.SerializeItem(writer, item);
            }
        }

        private static void SerializeItem(XmlWriter writer, object item, string itemName = null)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            if (item == null) throw new ArgumentNullException("item");

            var currentType = item.GetType();
            itemName = GetItemRootName(currentType, itemName);

            if (IsBuiltInType(currentType))
            {
                WriteBuiltInType(writer, item, itemName);
            }
            else if (IsGenericList(currentType))
            {
                WriteGenericList(writer, item, itemName, GetGenericListChildNodeName(currentType));
            }
            else
            {
                WriteCustomClass(writer, item, itemName);
            }
        }

        private static void WriteCustomClass(XmlWriter writer, object item, string itemName, Type itemType = null)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            // A null property value writes nothing, so on reading that property keeps the value
            // from its default constructor.
            if (item == null) return;

            itemType = itemType ?? item.GetType();

            if (itemType == typeof(object)) throw new ArgumentException("Cannot serialize objects of type 'object'.", "item");
            if (itemType.IsArray) throw new ArgumentException("Cannot serialize arrays.");
            if (itemType.IsInterface) throw new ArgumentException("Cannot serialize interfaces.");
            if (!itemType.IsGenericType && itemType.Implements<IList>()) throw new ArgumentException("Cannot serialize non-generic lists.");

            if (itemName.IsNullOrWhitespace())
                itemName = GetDefaultNodeName(itemType);

            var properties = GetPropertyInfo(itemType);
            // Attributes and elements are lazy queries over one lazy sequence, so each use
            // enumerates the properties again.
            var attribs = properties.Where(attr => attr.IsAttribute);
            var elems = properties.Where(elem => !elem.IsAttribute);

            if (attribs.Any(pi => pi.Info.PropertyType == typeof(object)))
            {
                throw new InvalidOperationException("Cannot serialize attributes of type 'object'.");
            }

            if (attribs.Any(pi => !IsBuiltInType(pi.Info.PropertyType)))
            {
                throw new InvalidOperationException("Cannot serialize attributes that are not of a built-in type.");
            }

            if (elems.Any(pi => pi.Info.PropertyType == typeof(object)))
            {
                throw new InvalidOperationException("Cannot serialize child elements of type 'object'.");
            }

            // All attributes must be written before any child element, which is why the attribute
            // loop comes first.
            writer.WriteStartElement(itemName);

            foreach (var attr in attribs)
            {
                WriteBuiltInType(writer, attr.Info.GetValue(item, null), attr.XmlName, true);
            }

            foreach (var elem in elems)
            {
                var type = elem.Info.PropertyType;
                if (IsGenericList(type))
                {
                    WriteGenericList(writer, elem.Info.GetValue(item, null), elem.XmlName, elem.XmlChildName);
                }
                else if (IsBuiltInType(type))
                {
                    WriteBuiltInType(writer, elem.Info.GetValue(item, null), elem.XmlName);
                }
                else
                {
                    WriteCustomClass(writer, elem.Info.GetValue(item, null), elem.XmlName, type);
                }
            }

            writer.WriteEndElement();
        }

        private static void WriteBuiltInType(XmlWriter writer, object elementValue, string elementName, bool asAttribute = false)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            if (elementValue == null) return;
            if (elementName.IsNullOrWhitespace()) throw new ArgumentOutOfRangeException("elementNama", "Cannot be null or empty");

            var nType = elementValue.GetType();
            if (!IsBuiltInType(nType))
            {
                throw new ArgumentOutOfRangeException("elementValue", 
                    String.Format("Unhandled type: '{0}'. Must be one of the built-in types.", nType.FullName));
            }

            var write = asAttribute
                    ? new Action<string, string>((name, value) => writer.WriteAttributeString(name, value))
                    : new Action<string, string>((name, value) => writer.WriteElementString(name, value));

            // Invariant culture matches the parsing side. For example, 1.5 is written as "1.5",
            // never "1,5". A bool is written as "True", which Boolean.Parse reads back.
            write(elementName, ((IConvertible)elementValue).ToString(CultureInfo.InvariantCulture));
        }

        private static void WriteGenericList(XmlWriter writer, object value, string listName, string listItemName)
        {
            if (writer == null) throw new ArgumentNullException("writer");
            if (value == null) return;
            if (listName.IsNullOrWhitespace()) throw new ArgumentOutOfRangeException("listName", "Cannot be null or empty");
            if (listItemName.IsNullOrWhitespace()) throw new ArgumentOutOfRangeException("listItemName", "Cannot be null or empty");

            if (value.GetType().GetGenericArguments()[0] == typeof(object))
                throw new ArgumentException("Cannot serialize IList<object>", "value");

            // Checks for IList rather than IsGenericList, so a list of arrays is rejected here as
            // well.
            bool isList = value.GetType().GetGenericArguments()[0].Implements<IList>();

            if(isList)
                throw new ArgumentException("Cannot serialize lists of lists.");

            writer.WriteStartElement(listName);

            // Null items are dropped, so a list holding nulls comes back shorter after a round
            // trip.
            var items = ((IList)value).Cast<object>().Where(item => item != null);

            foreach (var item in items)
            {
                // Each item is written under listItemName, not its own root name, which is the
                // name DeserializeGenericList looks for.
                SerializeItem(writer, item, listItemName);
            }

            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Must stay in step with the branches of DeserializeBuiltInType and GetDefaultValueFor. A
        /// type added only here would throw there.
        /// </summary>
        private static Type[] BaseTypes = new[]
        {
            typeof(short),
            typeof(ushort),
            typeof(int),
            typeof(uint),
            typeof(long),
            typeof(ulong),
            typeof(byte),
            typeof(sbyte),
            typeof(decimal),
            typeof(double),
            typeof(float),
            typeof(string),
            typeof(bool),
            typeof(char)
        };

        private static Type[] NumericTypes = new[]
        {
            typeof(short),
            typeof(ushort),
            typeof(int),
            typeof(uint),
            typeof(long),
            typeof(ulong),
            typeof(byte),
            typeof(sbyte),
            typeof(decimal),
            typeof(double),
            typeof(float),
        };

        /// <summary>
        /// Only public instance properties, including inherited ones, are ever seen. A property
        /// with no public accessor is never serialized, even if it has attributes.
        /// </summary>
        private const BindingFlags ReflectionFlags = BindingFlags.Instance
                                           | BindingFlags.Public
                                           | BindingFlags.FlattenHierarchy;
    }
}
