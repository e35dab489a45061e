using System.Diagnostics.Contracts;

namespace System.Xml.Serialization
{
    /// <summary>
    /// Indicates a target type is constructed with <see cref="FactoryType" />.
    /// Allows ConfigSerializer to find the factory class through the registry or its
    /// .config and use the factory to create the type.
    /// </summary>
    [Obsolete("not supporting config serialization at this time")]
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class ConstructWithFactoryAttribute : System.Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConstructWithFactoryAttribute" /> class.
        /// </summary>
        /// <param name="factoryMethodName">The name of the static factory method.</param>
        /// <param name="methodArguments">A string with arguments to be passed to the factory method.</param>
        public ConstructWithFactoryAttribute(string factoryMethodName, string methodArguments = null)
        {
            // Contract.Requires only runs when CONTRACTS_FULL is defined, so in other builds a
            // null or empty method name is not rejected here.
            Contract.Requires(!string.IsNullOrEmpty(factoryMethodName));

            this.MethodName = factoryMethodName;
            // Null when no arguments are given. FactoryType is never set here and must be supplied
            // as a named argument, e.g. [ConstructWithFactory("Create", FactoryType =
            // typeof(SomeFactory))].
            this.MethodArguments = methodArguments;
        }

        /// <summary>
        /// Gets the type of the factory.
        /// </summary>
        /// <value>The type of the factory.</value>
        public Type FactoryType { get; set; }

        /// <summary>
        /// Gets a string with arguments to be passed to the factory method.
        /// </summary>
        /// <value>The method arguments. If not present, null is used.</value>
        public string MethodArguments { get; set; }

        /// <summary>
        /// Gets the name of the factory method.
        /// </summary>
        /// <value>The name of the method.</value>
        public string MethodName { get; private set; }
    }
}
