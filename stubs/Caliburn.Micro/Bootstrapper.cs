// Stands in for Caliburn.Micro's Bootstrapper<TRootModel> (Caliburn.Micro 1.x, WPF): created as a
// resource of App.xaml, it sets the framework up for the running application and shows the root
// view model at startup. Only the members Netperf.UI's AppBootstrapper overrides.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// On creation: hooks the application's Startup and Exit, puts the application's assembly into
    /// <see cref="AssemblySource" />, calls <see cref="Configure" /> and connects <see cref="IoC" />
    /// to <see cref="GetInstance" />, <see cref="GetAllInstances" /> and <see cref="BuildUp" />.
    /// At startup it calls <see cref="DisplayRootView" />.
    /// </summary>
    public class Bootstrapper<TRootModel>
    {
        public Bootstrapper()
        {
            var application = Application.Current;
            if (application == null)
                return;

            application.Startup += (sender, e) => OnStartup(sender, e);
            application.Exit += (sender, e) => OnExit(sender, e);

            AssemblySource.Instance.Add(application.GetType().Assembly);
            Configure();

            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        /// <summary>
        /// Sets up the application's container and conventions.
        /// </summary>
        protected virtual void Configure()
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
            DisplayRootView();
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the root view model in a window.
        /// </summary>
        protected virtual void DisplayRootView()
        {
            IoC.Get<IWindowManager>().ShowWindow(IoC.Get<TRootModel>());
        }

        protected virtual object GetInstance(Type serviceType, string key)
        {
            return Activator.CreateInstance(serviceType);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type serviceType)
        {
            return new[] { Activator.CreateInstance(serviceType) };
        }

        /// <summary>
        /// Injects services into an object's properties; without a container there are none.
        /// </summary>
        protected virtual void BuildUp(object instance)
        {
        }
    }
}
