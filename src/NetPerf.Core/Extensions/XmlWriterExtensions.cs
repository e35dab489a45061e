/*
 * Adds WriteAttributeString overloads for int, double and float to XmlWriter. Each one turns the
 * number into text with ToStorageString and passes it to the string overload. Because they sit in
 * the System.Xml namespace, any file importing System.Xml sees them.
 */
namespace System.Xml
{
    public static class XmlExtensions
    {
        public static void WriteAttributeString(this XmlWriter writer, string attributeName, int value)
        {
            writer.WriteAttributeString(attributeName, value.ToStorageString());
        }

        public static void WriteAttributeString(this XmlWriter writer, string attributeName, double value)
        {
            writer.WriteAttributeString(attributeName, value.ToStorageString());
        }

        public static void WriteAttributeString(this XmlWriter writer, string attributeName, float value)
        {
            writer.WriteAttributeString(attributeName, value.ToStorageString());
        }
    }
}
