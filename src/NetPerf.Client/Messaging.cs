using System;
using System.Threading;
using NetPerf.Core.Interfaces;
using System.Reflection;
using NetPerf.Core;

// ReSharper disable CheckNamespace
namespace NetPerf.Client
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Container for the default service to use.  It will determine when the module is loaded and how to report metadata effectively.
    /// </summary>
    [CLSCompliant(false)]
    public static class Messaging
    {
        /// <summary>
        /// Read and written without the lock, so the handlers are attached once only if the first
        /// setup is not raced by the setter.
        /// </summary>
        private static bool EventsWiredUp;
        /// <summary>
        /// Volatile because the getter reads this field outside the lock as the first check of a
        /// double-checked lazy initialisation.
        /// </summary>
        private static volatile IClientMessageService _service;
        private static readonly object ServiceLock = new object();
        /// <summary>
        /// Get or set the default service to use for all client-based reporting.  If it is not set by the time it is initially used, it will use the Core CoreClientMessageService with a NamedPipesIMessageProcessorSenderV1 message processor.
        /// </summary>
        /// <value>
        /// The service.
        /// </value>
        public static IClientMessageService Service
        {
            get
            {
                if (_service == null)
                {
                    lock (ServiceLock)
                    {
                        // Checked again inside the lock so only one thread builds the default
                        // service when several see null at once.
                        if (_service == null)
                        {
                            _service = new CoreClientMessageService(new NamedPipesIMessageProcessorSenderV1());
                            // Passing true means there is no previous service to stop on this
                            // path.
                            SetupService(null, _service, true);
                        }
                    }
                }
                return _service;
            }
            set
            {
                var oldService = _service;
                // The field is replaced before the old service is stopped and before the new one
                // is given metadata, so events can reach the new service first.
                _service = value;
                SetupService(oldService, value, false);
            }
        }

        static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Goes through the Service getter, so an assembly loading before any service exists
            // creates the default one.
            ProcessAssemblyForMetadata(Service, args.LoadedAssembly);
        }

        static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            // Checks the field rather than the property so that shutting down does not create a
            // default service just to stop it.
            if (_service == null)
                return;
            Service.Stop();
        }

        static void CurrentDomain_DomainUnload(object sender, EventArgs e)
        {
            if (_service == null)
                return;
            Service.Stop();
        }

        /// <summary>
        /// Notifies that the method has entered.  This will be sent to the current default Service.
        /// </summary>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="methodId">The method identifier.</param>
        /// <remarks>Please note that the module identifier is generated using the InstrumentationInjector.  It is not the raw metadata for this if done through the Core methods</remarks>
        public static void EnterMethod(int moduleId, int methodId)
        {
            // Calls with module id 0 are dropped before they reach the service. Reading Service
            // here creates the default service on first use.
            if (moduleId == 0 || Service == null)
                return;
            Service.EnterMethod(moduleId, methodId);
        }

        /// <summary>
        /// Notifies that a generic method has entered.  This will be sent to the current default Service.
        /// </summary>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="methodId">The method identifier.</param>
        /// <param name="classTypes">The class types in the generic.</param>
        /// <param name="methodTypes">The method types in the generic.</param>
        /// <remarks>Please note that the module identifier is generated using the InstrumentationInjector.  It is not the raw metadata for this if done through the Core methods</remarks>
        public static void EnterGenericMethod(int moduleId, int methodId, string[] classTypes, string[] methodTypes)
        {
            if (moduleId == 0 || Service == null)
                return;
            Service.EnterGenericMethod(moduleId, methodId, classTypes, methodTypes);
        }

        /// <summary>
        /// Notifies that the method has exited.  This will be sent to the current default Service.
        /// </summary>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="methodId">The method identifier.</param>
        /// <remarks>Please note that the module identifier is generated using the InstrumentationInjector.  It is not the raw metadata for this if done through the Core methods</remarks>
        public static void ExitMethod(int moduleId, int methodId)
        {
            if (moduleId == 0 || Service == null)
                return;
            Service.ExitMethod(moduleId, methodId);
        }

        /// <summary>
        /// Notifies that an instrumentation point was hit.  This will be sent to the current default Service.
        /// </summary>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="pointId">The point identifier.</param>
        public static void InstrumentationPointHit(int moduleId, int pointId)
        {
            if (moduleId == 0 || Service == null)
                return;
            Service.InstrumentationPointHit(moduleId, pointId);
        }

        /// <summary>
        /// Notifies that a generic method has exited.  This will be sent to the current default Service.
        /// </summary>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="methodId">The method identifier.</param>
        /// <param name="classTypes">The class types in the generic.</param>
        /// <param name="methodTypes">The method types in the generic.</param>
        /// <remarks>Please note that the module identifier is generated using the InstrumentationInjector.  It is not the raw metadata for this if done through the Core methods</remarks>
        public static void ExitGenericMethod(int moduleId, int methodId, string[] classTypes, string[] methodTypes)
        {
            if (moduleId == 0 || Service == null)
                return;
            Service.ExitGenericMethod(moduleId, methodId, classTypes, methodTypes);
        }

        /// <summary>
        /// Stop the current default service.
        /// </summary>
        public static void Stop()
        {
            // Reading Service here creates the default service if none existed yet, and then stops
            // it.
            if (Service != null)
            {
                Service.Stop();
            }
        }

        /// <summary>
        /// Registers the assembly's full name once for every module that has instrumentation data
        /// and a positive module id. An assembly with two such modules is therefore registered
        /// twice.
        /// </summary>
        static void ProcessAssemblyForMetadata(IClientMessageService service, Assembly assem)
        {
            foreach (var mod in assem.GetModules())
            {
                var instData = mod.InstrumentationDataString();
                var modId = mod.ModuleIdentifier();
                if (instData != null && modId > 0)
                {
                    service.RegisterMetadata(assem.FullName, instData);
                }
            }
        }

        static void SetupService(IClientMessageService oldService, IClientMessageService newService, bool initialize)
        {
            if (!initialize && oldService != null)
            {
                // The old service is stopped on a background thread so the setter returns at once
                // and that thread cannot keep the process alive.
                var t = new Thread(oldService.Stop);
                t.IsBackground = true;
                t.Start();
            }
            // Handlers are attached at most once per process. They reach the current service
            // through the field or property, so replacing the service does not need them rewired.
            if (!EventsWiredUp)
            {
                AppDomain.CurrentDomain.DomainUnload += CurrentDomain_DomainUnload;
                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
                AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
                EventsWiredUp = true;
            }
            // AssemblyLoad only fires for loads that happen after subscription, so assemblies that
            // are already loaded are replayed to the new service here.
            var assems = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var a in assems)
            {
                ProcessAssemblyForMetadata(newService, a);
            }
        }
    }
}
