using System.Collections.Generic;
using System.ComponentModel;

namespace NetPerf.Common
{
    /// <summary>
    /// An <see cref="IDataErrorInfo"/> that also tells whether there is any error, and all of them by property.
    /// </summary>
    public interface IDataErrorInfoEx : IDataErrorInfo
    {
        bool HasError { get; }

        /// <summary>
        /// Keys are property names and values are their error messages.
        /// </summary>
        Dictionary<string, string> GetErrors();
    }
}
