using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;

namespace System
{
    /// <summary>
    /// Contains extension methods applied to <see cref="Type"/>.
    /// </summary>
    [Pure]
    public static class TypeExtensions
    {
        /// <summary>
        /// For an interface, true when element implements it. For any other type, true only for a
        /// proper base class, so typeof(string).Implements&lt;string&gt;() is false.
        /// </summary>
        public static bool Implements(this Type element, Type implementedType)
        {
            if (implementedType.IsInterface)
            {
                // handles the interface type specifically.
                return element.FindInterfaces((candidateType, typeToMatch)
                    => candidateType == (Type)typeToMatch, implementedType).IsNotEmpty();
            }

            // Supports only the interface/base class model ...
            for (var t = element.BaseType; t != null; t = t.BaseType)
            {
                if (t == implementedType)
                    return true;
            }
            return false;
        }

        public static bool Implements<T>(this Type element)
        {
            return Implements(element, typeof(T));
        }
    }
}
