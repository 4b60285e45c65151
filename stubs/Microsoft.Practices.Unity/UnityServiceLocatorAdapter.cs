// Stand-in for the Unity adapter of the Common Service Locator: ServiceLocator calls answered by the Unity stand-in container.
using System;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Unity
{
    public class UnityServiceLocatorAdapter : IServiceLocator
    {
        private readonly IUnityContainer container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            this.container = container;
        }

        public TService GetInstance<TService>()
        {
            return container.Resolve<TService>();
        }

        public object GetInstance(Type serviceType)
        {
            return container.Resolve(serviceType);
        }
    }
}
