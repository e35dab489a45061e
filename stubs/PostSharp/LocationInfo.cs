// Stands in for PostSharp's PostSharp.Reflection.LocationInfo: the field or property an aspect
// is applied to, as the weaver describes it to CompileTimeValidate. Only the members
// Netperf.UI's CaliburnPropertyChangedAspect uses.
using System;
using System.Reflection;

namespace PostSharp.Reflection
{
    /// <summary>
    /// A field or a property.
    /// </summary>
    public sealed class LocationInfo
    {
        private readonly MemberInfo _member;

        public LocationInfo(PropertyInfo property)
        {
            if (property == null)
                throw new ArgumentNullException("property");
            _member = property;
        }

        public LocationInfo(FieldInfo field)
        {
            if (field == null)
                throw new ArgumentNullException("field");
            _member = field;
        }

        /// <summary>
        /// The name of the field or property.
        /// </summary>
        public string Name
        {
            get { return _member.Name; }
        }

        /// <summary>
        /// The type that declares the field or property.
        /// </summary>
        public Type DeclaringType
        {
            get { return _member.DeclaringType; }
        }
    }
}
