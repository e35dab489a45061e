using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace NetPerf.Common.Configuration
{
    using StringExtensions = global::System.StringExtensions;

    /// <summary>
    /// Extends <see cref="PropertyInfo" />.
    /// </summary>
    internal class ExPropertyInfo
    {
        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <value>The information.</value>
        public PropertyInfo Info { [Pure] get { return this._info; } }

        /// <summary>
        /// Gets a value indicating whether this instance is an XML attribute.
        /// <para>If false, this instance is an XML element.</para>
        /// </summary>
        /// <value><c>true</c> if this instance is attribute; otherwise, <c>false</c>.</value>
        public bool IsAttribute { [Pure] get { return this._isAttribute; } }

        /// <summary>
        /// Gets the name of the XML child node.
        /// </summary>
        /// <value>The name of the XML child node.</value>
        public string XmlChildName { [Pure] get { return this._xmlChildName; } }

        /// <summary>
        /// Gets the name of the XML node.
        /// </summary>
        /// <value>The name of the XML node.</value>
        public string XmlName { [Pure] get { return this._xmlName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExPropertyInfo"/> class.
        /// </summary>
        /// <param name="info">The description information.</param>
        public ExPropertyInfo(PropertyInfo info)
        {
            // A null PropertyInfo is rejected before anything reads its attributes.
            Contract.Requires(info != null);

            // Properties marked XmlIgnore must be filtered out before construction, because this
            // type has no state for an ignored property.
            Contract.Requires(Contract.ForAll(info.GetCustomAttributes(false),
                                              attr => !(attr is XmlIgnoreAttribute)));

            this._info = info;

            // The attributes are read once with inherit set to false, so attributes declared only
            // on an overridden base property are not seen.
            object[] attributes = this._info.GetCustomAttributes(false);
            // Any XmlAttribute makes the property an attribute, and this check wins over the list
            // and element branches below.
            this._isAttribute = attributes.Any(attr => attr is XmlAttributeAttribute);

            if (this._isAttribute)
            {
                // The first non-blank AttributeName is used. With none, or only blank ones, the
                // property name is the fallback, so [XmlAttribute("")] on Port gives "Port".
                this._xmlName = attributes.Where(attr => attr is XmlAttributeAttribute)
                                          .Select(attr => ((XmlAttributeAttribute)attr).AttributeName)
                                          .Where(name => !StringExtensions.IsNullOrWhitespace(name))
                                          .DefaultIfEmpty(this._info.Name)
                                          .First();
            }
            else if (ConfigSerializer.IsGenericList(info.PropertyType))
            {
                // The container element's name comes from XmlArray's ElementName, falling back to
                // the property name.
                this._xmlName = attributes.Where(attr => attr is XmlArrayAttribute)
                                          .Select(attr => ((XmlArrayAttribute)attr).ElementName)
                                          .Where(name => !StringExtensions.IsNullOrWhitespace(name))
                                          .DefaultIfEmpty(this._info.Name)
                                          .First();
                // The child name comes from XmlArrayItem, or else from ConfigSerializer for the
                // list type. It is set only in this branch, so it stays null for attributes and
                // plain elements.
                this._xmlChildName = attributes.Where(attr => attr is XmlArrayItemAttribute)
                                               .Select(attr => ((XmlArrayItemAttribute)attr).ElementName)
                                               .Where(name => !StringExtensions.IsNullOrWhitespace(name))
                                               .DefaultIfEmpty(ConfigSerializer.GetGenericListChildNodeName(this._info.PropertyType))
                                               .First();
            }
            else
            {
                // This is a plain element, named by XmlElement's ElementName or by the property
                // name.
                this._xmlName = attributes.Where(attr => attr is XmlElementAttribute)
                                          .Select(attr => ((XmlElementAttribute)attr).ElementName)
                                          .Where(name => !StringExtensions.IsNullOrWhitespace(name))
                                          .DefaultIfEmpty(this._info.Name)
                                          .First();
            }
        }
        private readonly string _xmlName;
        private readonly string _xmlChildName;
        private readonly PropertyInfo _info;
        private readonly bool _isAttribute;
    }
}
