// Stands in for PostSharp's PostSharp.Aspects.LocationInterceptionAspect and
// LocationInterceptionArgs: the base of an aspect that intercepts the setting of a field or
// property. Only the members Netperf.UI's CaliburnPropertyChangedAspect uses. There is no
// PostSharp weaver here, so nothing calls an aspect at run time; under the weaver the woven
// setter calls OnSetValue with arguments whose ProceedSetValue stores the value.
using System;
using PostSharp.Reflection;

namespace PostSharp.Aspects
{
    /// <summary>
    /// An aspect applied to a field or property; the weaver routes every set of that location
    /// through <see cref="OnSetValue" />.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public abstract class LocationInterceptionAspect : Attribute
    {
        /// <summary>
        /// Called by the weaver for each location the aspect is applied to; false leaves the
        /// location alone.
        /// </summary>
        public virtual bool CompileTimeValidate(LocationInfo locationInfo)
        {
            return true;
        }

        /// <summary>
        /// Called instead of the location's setter; by default it only stores the value.
        /// </summary>
        public virtual void OnSetValue(LocationInterceptionArgs args)
        {
            args.ProceedSetValue();
        }
    }

    /// <summary>
    /// The set being intercepted, as the weaver hands it to <see cref="LocationInterceptionAspect.OnSetValue" />.
    /// </summary>
    public abstract class LocationInterceptionArgs
    {
        /// <summary>
        /// The object whose location is set (null for a static location).
        /// </summary>
        public abstract object Instance { get; }

        /// <summary>
        /// The name of the field or property.
        /// </summary>
        public abstract string LocationName { get; }

        /// <summary>
        /// The value being set.
        /// </summary>
        public abstract object Value { get; set; }

        /// <summary>
        /// Stores <see cref="Value" /> in the location (runs the original setter).
        /// </summary>
        public abstract void ProceedSetValue();
    }
}
