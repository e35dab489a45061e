// Stands in for Caliburn.Micro's AssemblySource (Caliburn.Micro 1.x): the assemblies searched for
// view models and views. The Bootstrapper puts the application's assembly into it.
using System.Reflection;

namespace Caliburn.Micro
{
    /// <summary>
    /// The assemblies that hold the application's view models and views.
    /// </summary>
    public static class AssemblySource
    {
        public static readonly BindableCollection<Assembly> Instance = new BindableCollection<Assembly>();
    }
}
