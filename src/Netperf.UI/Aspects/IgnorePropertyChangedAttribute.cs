using System;

namespace Netperf_UI.Aspects
{
    /// <summary>
    /// Marks a class whose properties <see cref="CaliburnPropertyChangedAspect" /> leaves alone:
    /// the class raises its own property changes, or has none to raise.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class IgnorePropertyChangedAttribute : Attribute
    {
    }
}
