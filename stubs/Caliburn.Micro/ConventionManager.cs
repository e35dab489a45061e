// Stands in for Caliburn.Micro's ConventionManager (Caliburn.Micro 1.x): the hook through which
// an application sets the validation of the bindings made by convention.
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ConventionManager
    {
        /// <summary>
        /// Sets the validation of a binding made by convention, given the view model's type and
        /// the bound property. By default data errors are shown for IDataErrorInfo view models.
        /// </summary>
        public static Action<Binding, Type, PropertyInfo> ApplyValidation = (binding, viewModelType, property) =>
        {
            if (typeof(IDataErrorInfo).IsAssignableFrom(viewModelType))
                binding.ValidatesOnDataErrors = true;
        };
    }
}
