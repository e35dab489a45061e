// Stands in for Caliburn.Micro's ViewLocator (Caliburn.Micro 1.x): finds and creates the view of a
// view model. Only the members Netperf.UI calls or replaces.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// Finds the view for a view model.
    /// </summary>
    public static class ViewLocator
    {
        /// <summary>
        /// The view for a view-model type, shown at a display location, in a context (null for
        /// the default view). By default the type whose full name is the view model's without
        /// "Model"; applications replace it with their own rule.
        /// </summary>
        public static Func<Type, DependencyObject, object, UIElement> LocateForModelType = (modelType, displayLocation, context) =>
        {
            var viewTypeName = modelType.FullName.Replace("Model", String.Empty);
            var viewType = AssemblySource.Instance
                .SelectMany(assembly => assembly.GetExportedTypes())
                .FirstOrDefault(type => type.FullName == viewTypeName);

            if (viewType != null)
                return GetOrCreateViewType(viewType);

            return new TextBlock { Text = String.Format("{0} not found.", viewTypeName) };
        };

        /// <summary>
        /// An instance of the view type: from the container when it has one, else a new one.
        /// </summary>
        public static UIElement GetOrCreateViewType(Type viewType)
        {
            var view = IoC.GetAllInstances(viewType).FirstOrDefault() as UIElement;
            if (view != null)
                return view;

            if (viewType.IsAbstract || !typeof(UIElement).IsAssignableFrom(viewType))
                return new TextBlock { Text = String.Format("Cannot create {0}.", viewType.FullName) };

            return (UIElement)Activator.CreateInstance(viewType);
        }
    }
}
