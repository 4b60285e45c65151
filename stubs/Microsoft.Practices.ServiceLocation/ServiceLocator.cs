// Stand-in for the Common Service Locator 1.0 (Microsoft.Practices.ServiceLocation): only the members the program calls.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    public interface IServiceLocator
    {
        TService GetInstance<TService>();

        object GetInstance(Type serviceType);
    }

    public delegate IServiceLocator ServiceLocatorProvider();

    public static class ServiceLocator
    {
        private static ServiceLocatorProvider currentProvider;

        /// <summary>Asks the provider each time; before SetLocatorProvider it throws NullReferenceException.</summary>
        public static IServiceLocator Current
        {
            get { return currentProvider(); }
        }

        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            currentProvider = newProvider;
        }
    }
}
