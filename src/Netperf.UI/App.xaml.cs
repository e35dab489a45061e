using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using Autofac;
using NetPerf.Common;
using Netperf_UI.ViewModels;
using NetPerf.Common.Configuration;
using System.Security.Principal;
using Netperf_UI.ViewModels.StartupWorkflow;

namespace Netperf_UI
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Caliburn bootstrapper backed by an Autofac container, with AppController as the root.
    /// </summary>
    class AppBootstrapper : Caliburn.Micro.Bootstrapper<AppController>
    {
        private readonly Caliburn.Micro.ILog _logger = Caliburn.Micro.LogManager.GetLog(typeof (AppBootstrapper));

        private Autofac.IContainer _container;
        private IAppConfig _config;
        private AppController _rootController;

        protected Autofac.IContainer Container { get { return _container; } }

        protected override void Configure()
        {
            // View models are types ending in "VM" in a ".ViewModels" namespace that implement
            // INotifyPropertyChanged; views are the types in a ".Views" namespace. Every resolve
            // gives a new instance of either.
            var builder = new Autofac.ContainerBuilder();

            // register view models
            builder.RegisterAssemblyTypes(Caliburn.Micro.AssemblySource.Instance.ToArray())
                   .Where(type => type.Name.EndsWith("VM"))
                   .Where(type => !String.IsNullOrWhiteSpace(type.Namespace) && type.Namespace.Contains(".ViewModels"))
                   .Where(type => type.GetInterface(typeof (System.ComponentModel.INotifyPropertyChanged).Name) != null)
                   .AsSelf()
                   .InstancePerDependency();

            // register views
            builder.RegisterAssemblyTypes(Caliburn.Micro.AssemblySource.Instance.ToArray())
                   .Where(type => !String.IsNullOrWhiteSpace(type.Namespace) && type.Namespace.Contains(".Views"))
                   .AsSelf()
                   .InstancePerDependency();

            // The lambda reads _config when it is resolved, not now, so it sees the value
            // OnStartup sets; before OnStartup there is no config to give.
            builder.Register(c=>_config).AsSelf().InstancePerLifetimeScope();
                

            // register client services
            builder.Register(c => new Caliburn.Micro.WindowManager()).As<Caliburn.Micro.IWindowManager>().SingleInstance();
            builder.Register(c => new WindowManagerEx()).As<IWindowManagerEx>().SingleInstance();

            // One shared aggregator, so publishers and subscribers meet on the same instance.
            builder.Register(c => new Caliburn.Micro.EventAggregator()).As<Caliburn.Micro.IEventAggregator>().SingleInstance();

            // Hook for subclasses to add registrations before the container is built.
            ConfigureContainer(builder);

            _container = builder.Build();

            // These replace Caliburn's defaults once the container exists.
            ConfigureResolutionRules();
            ConfigureCaliburnConventions();
        }

        private void ConfigureCaliburnConventions()
        {
            // Every binding Caliburn creates reports exceptions thrown by setters; view models
            // that implement IDataErrorInfo, such as InstrumentationConfigVM, also report their
            // indexer errors.
            Caliburn.Micro.ConventionManager.ApplyValidation = (bind, typ, info) =>
                {
                    bind.ValidatesOnExceptions = true;
                    if (typeof(System.ComponentModel.IDataErrorInfo).IsAssignableFrom(typ))
                        bind.ValidatesOnDataErrors = true;
                };
        }


        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // A configuration file that cannot be read falls back to the defaults, so the
            // application still starts.
            var configResult = AppConfigParser.Read(Utility.ApplicationConfigFilePath);
            _config = configResult.HasError ? AppConfigParser.DefaultConfig : configResult.Data;

            // _config must be set before the base startup shows the root view.
            base.OnStartup(sender, e);
        }

        protected override void DisplayRootView()
        {
            var events = Caliburn.Micro.IoC.Get<Caliburn.Micro.IEventAggregator>();

            // The root controller is built here, not by the container, and subscribed before it
            // starts so it receives the first events.
            _rootController = new AppController(Caliburn.Micro.IoC.Get<IWindowManagerEx>(), events);
            events.Subscribe(_rootController);

            _rootController.StartApplication();
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            // Written on every exit, including the defaults when the file could not be read.
            AppConfigParser.Write(Utility.ApplicationConfigFilePath, _config);

            base.OnExit(sender, e);

            // Ends the process at once after the base shutdown; nothing after this line runs.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }


        private void ConfigureResolutionRules()
        {
            // Model type to view type by name: "X.ViewModels.ShellViewModel" drops every "Model"
            // to give "X.Views.ShellView"; a trailing "VM" is removed. With a context the last
            // four characters are dropped and "." plus the context added, e.g.
            // "X.Views.Shell.Edit".
            Caliburn.Micro.ViewLocator.LocateForModelType = (modelType, displayLocation, context) =>
                {
                    var viewTypeName = modelType.FullName.Replace("Model", String.Empty);
                    if (viewTypeName.EndsWith("VM"))
                        viewTypeName = viewTypeName.Remove(viewTypeName.Length - 2);

                    if (context != null)
                    {
                        viewTypeName = viewTypeName.Remove(viewTypeName.Length - 4, 4);
                        viewTypeName = viewTypeName + "." + context;
                    }

                    // The first exported type with exactly that full name, across all assemblies
                    // Caliburn knows.
                    var viewType = Caliburn.Micro.AssemblySource.Instance
                        .SelectMany(assembly => assembly.GetExportedTypes(), (assembly, type) => new { assembly, type })
                        .Where(a => a.type.FullName == viewTypeName)
                        .Select(a => a.type)
                        .FirstOrDefault();

                    if (viewType != null)
                        return Caliburn.Micro.ViewLocator.GetOrCreateViewType(viewType);

                    // A missing view shows a text block naming the type it looked for, instead of
                    // throwing.
                    return new System.Windows.Controls.TextBlock { Text = String.Format("{0} not found.", viewTypeName) };
                };
        }

        /// <summary>
        /// Without a key the service is resolved by type, with one by name; anything not registered
        /// throws, naming the key or else the type.
        /// </summary>
        protected override object GetInstance(Type serviceType, string key)
        {
            if (String.IsNullOrWhiteSpace(key))
            {
                if (Container.IsRegistered(serviceType))
                    return Container.Resolve(serviceType);
            }
            else if (Container.IsRegisteredWithKey(key, serviceType))
                return Container.ResolveNamed(key, serviceType);

            throw new Exception(String.Format("Could not locate any instances of contract {0}.",
                                               key ?? serviceType.Name));
        }

        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            // Autofac resolves IEnumerable<T> as every registration of T, empty when there is
            // none.
            return Container.Resolve(typeof (IEnumerable<>).MakeGenericType(serviceType)) as IEnumerable<object>;
        }

        protected override void BuildUp(object instance)
        {
            // Fills the properties of an instance the container did not create.
            Container.InjectProperties(instance);
        }

        protected virtual void ConfigureContainer(Autofac.ContainerBuilder builder)
        {}
    }
}
