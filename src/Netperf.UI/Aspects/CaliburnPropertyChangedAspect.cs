using System;
using Caliburn.Micro;
using PostSharp.Aspects;
using PostSharp.Reflection;

namespace Netperf_UI.Aspects
{
    /// <summary>
    /// A PostSharp location aspect for the properties of a Caliburn view model
    /// (<see cref="PropertyChangedBase" />, e.g. an NPScreen): once the property has been set it
    /// calls <see cref="PropertyChangedBase.NotifyOfPropertyChange(string)" /> for it, so that an
    /// auto-property notifies the UI. It is skipped for classes marked
    /// <see cref="IgnorePropertyChangedAttribute" /> and for classes that are not view models.
    /// </summary>
    /// <remarks>The PostSharp weaver makes the setters call <see cref="OnSetValue" />; without the
    /// weaver the attribute does nothing.</remarks>
    [Serializable]
    public sealed class CaliburnPropertyChangedAspect : LocationInterceptionAspect
    {
        /// <summary>
        /// Runs at build time; returning false leaves the property untouched. The ignore attribute
        /// counts when declared on a base class too.
        /// </summary>
        public override bool CompileTimeValidate(LocationInfo locationInfo)
        {
            var type = locationInfo.DeclaringType;
            return typeof(PropertyChangedBase).IsAssignableFrom(type)
                && !type.IsDefined(typeof(IgnorePropertyChangedAttribute), true);
        }

        public override void OnSetValue(LocationInterceptionArgs args)
        {
            // The value is stored before notifying, so handlers read the new one. Every set
            // notifies, even when the value is unchanged.
            args.ProceedSetValue();

            var viewModel = args.Instance as PropertyChangedBase;
            if (viewModel != null)
                viewModel.NotifyOfPropertyChange(args.LocationName);
        }
    }
}
