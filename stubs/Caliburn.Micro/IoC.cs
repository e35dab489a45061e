// Stands in for Caliburn.Micro's IoC (Caliburn.Micro 1.x): the static service locator that the
// Bootstrapper connects to the application's container. Only the members Netperf.UI calls, and
// what the Bootstrapper and Coroutine use.
using System;
using System.Collections.Generic;

namespace Caliburn.Micro
{
    /// <summary>
    /// Resolves services through the container the <see cref="Bootstrapper{TRootModel}" /> set up.
    /// </summary>
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) =>
        {
            throw new InvalidOperationException("IoC is not initialized: no Bootstrapper has been started.");
        };

        public static Func<Type, IEnumerable<object>> GetAllInstances = service =>
        {
            throw new InvalidOperationException("IoC is not initialized: no Bootstrapper has been started.");
        };

        /// <summary>
        /// Injects the container's services into an object's properties; without a container
        /// there is nothing to inject.
        /// </summary>
        public static Action<object> BuildUp = instance => { };

        public static T Get<T>(string key = null)
        {
            return (T)GetInstance(typeof(T), key);
        }
    }
}
