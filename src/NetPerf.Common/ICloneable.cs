using System;

namespace NetPerf.Common
{
    /// <summary>
    /// A strongly typed <see cref="ICloneable"/>.
    /// </summary>
    public interface ICloneable<T> : ICloneable
    {
        /// <summary>
        /// Hides the object-returning ICloneable.Clone, which implementers must still provide.
        /// </summary>
        new T Clone();
    }
}
