/*
 * Helpers over a forward-only XmlReader and an XmlWriter. ReadElement checks the element name and
 * gathers the attributes into a PropertyBag. It then builds the object from that bag and feeds
 * each child node to a callback until the matching end tag, which it consumes. ReadElementList
 * runs the same loop, collecting one item per callback. Each callback must move the reader past
 * the node it handles, or the loops never advance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace System.Xml
{
    using System.Globalization;
    using NetPerf.Common.Configuration;

    public static class XmlExtensions
    {
        public static bool IsEndElement(this XmlReader reader, string elementName)
        {
            // True for a self-closing element whatever its name, or for an end tag with the given
            // name; false at end of input.
            return (!reader.EOF && (reader.IsEmptyElement || (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == elementName)));
        }

        public static bool IsWithinElement(this XmlReader reader, string elementName)
        {
            // Stays true until the reader reaches the end tag of that name or the end of input.
            return (!reader.EOF && (reader.NodeType != XmlNodeType.EndElement || reader.LocalName != elementName));
        }

        public static int ReadAttributeAsInt(this XmlReader reader)
        {
            // Parses the current node's Value, such as an attribute. It throws FormatException for
            // non-numeric text and OverflowException outside the Int32 range.
            return Int32.Parse(reader.Value, CultureInfo.InvariantCulture);
        }

        public static T ReadElementAsEnum<T>(this XmlReader reader)
            where T : struct
        {
            // The struct constraint also admits types that are not enums, so the check is done at
            // run time.
            if(!typeof(T).IsEnum)
                throw new ArgumentException("The generic type must be an enumeration type.", "T");

            var elementText = reader.ReadElementContentAsString();

            // Enum.Parse here is case-sensitive and accepts a member name or a numeric string; an
            // unknown name throws ArgumentException.
            return (T)Enum.Parse(typeof(T), elementText);
        }

        /// <param name="reader">The reader.</param>
        /// <param name="expectedElementName">The name of the element expected to be present.</param>
        /// <param name="constructObject">Maps the collected attributes to construct an instance.</param>
        /// <param name="readChildElement">Maps an element to the object constructed. If not overloaded, child elements will be ignored.</param>
        /// <param name="readAttribute">Maps an attribute to the object constructed. If not overloaded, attributes will be ignored.</param>
        /// <typeparam name="TElement">Te type of row to convert the child element to.</typeparam>
        /// <returns>An <typeparamref name="TElement"/>.</returns>
        public static TElement ReadElement<TElement>(this XmlReader reader, string expectedElementName, Func<PropertyBag, TElement> constructObject, Action<XmlReader, string, TElement> readChildElement = null, Action<PropertyBag, XmlReader, string> readAttribute = null)
        {
            // The name is taken before moving to the attributes, because MoveToNextAttribute
            // changes LocalName to each attribute's name.
            var thisElementName = reader.LocalName;
            if(!thisElementName.IgnoreCaseEq(expectedElementName))
                throw new XmlException(String.Format("Unexpected element name: '{0}'. Expected: '{1}'.", thisElementName, expectedElementName));

            // By default, each attribute's raw string is stored under its own name.
            readAttribute = readAttribute ?? ((pbag, rdr, attributeName) => pbag[attributeName] = rdr.Value);
            readChildElement = readChildElement ?? ((rdr, childName, elem) => rdr.Skip());

            // Read before visiting the attributes, because IsEmptyElement is false while the
            // reader sits on an attribute node.
            var isEmptyElement = reader.IsEmptyElement;
            var propertyBag = new PropertyBag();

            while(reader.MoveToNextAttribute())
                readAttribute(propertyBag, reader, reader.LocalName);
            var element = constructObject(propertyBag);

            if(isEmptyElement)
            {
                // ReadStartElement moves from the attribute back to the element, and on a
                // self-closing element it consumes the whole element.
                reader.ReadStartElement();
                return element;
            }

            reader.ReadStartElement();

            if(readChildElement != null)
            {
                // Whitespace or text between children also reaches the callback, with an empty
                // LocalName; the default callback skips it.
                while(reader.IsWithinElement(thisElementName))
                    readChildElement(reader, reader.LocalName, element);
            }

            // Only consumed when the reader is actually on the end tag, so input that ends early
            // does not throw here.
            if(reader.IsEndElement(thisElementName))
                reader.ReadEndElement();

            return element;
        }

        public static IList<T> ReadElementList<T>(this XmlReader reader, Func<XmlReader, T> listItemReader)
        {
            // Recorded before ReadStartElement, because the loop below needs this name to
            // recognise its own end tag.
            var elementName = reader.LocalName;
            var items = new List<T>();
            
            if(reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return items;
            }

            reader.ReadStartElement();
            while(reader.IsWithinElement(elementName))
            {
                var item = listItemReader(reader);
                items.Add(item);
            }
            // Skipping ReadEndElement at end of input avoids an exception on truncated XML.
            if(!reader.EOF)
                reader.ReadEndElement();

            return items;
        }

        public static void WriteElementList<T>(this XmlWriter writer, IEnumerable<T> items, string elementName, Action<XmlWriter, T> listItemWriter)
        {
            // IsNotEmpty is false for null too, so a null or empty sequence writes nothing, not
            // even an empty wrapper element.
            if(items.IsNotEmpty())
            {
                writer.WriteStartElement(elementName);
                    foreach(var item in items)
                        listItemWriter(writer, item);
                writer.WriteEndElement();
            }
        }
    }
}
