// Stand-in for Prism CAL v2 (Microsoft.Practices.Composite.UnityExtensions): starts the application over the Unity stand-in.
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Composite.UnityExtensions
{
    public abstract class UnityBootstrapper
    {
        protected IUnityContainer Container { get; private set; }

        protected abstract ILoggerFacade LoggerFacade { get; }

        protected abstract IModuleCatalog GetModuleCatalog();

        protected abstract DependencyObject CreateShell();

        /// <summary>
        /// Container, then the shell with its regions, then the modules in catalog order. ServiceLocator
        /// is usable from the shell's construction on; modules register their services after the shell.
        /// </summary>
        public void Run()
        {
            ILoggerFacade logger = LoggerFacade;
            if (logger == null)
            {
                throw new System.InvalidOperationException("LoggerFacade returned null.");
            }
            logger.Log("Creating Unity container", Category.Debug, Priority.Low);
            Container = new UnityContainer();

            logger.Log("Configuring container", Category.Debug, Priority.Low);
            ConfigureContainer();
            ServiceLocator.SetLocatorProvider(() => Container.Resolve<IServiceLocator>());

            // Prism configures region adapter mappings and default region behaviours before the
            // shell; this stub skips both.
            logger.Log("Creating shell", Category.Debug, Priority.Low);
            DependencyObject shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, Container.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
            }

            logger.Log("Initializing modules", Category.Debug, Priority.Low);
            // Modules are resolved and initialised here in plain catalog order, unlike Prism,
            // whose module manager orders them by declared dependencies and leaves on-demand
            // modules unloaded.
            foreach (System.Type moduleType in Container.Resolve<IModuleCatalog>().ModuleTypes)
            {
                ((IModule)Container.Resolve(moduleType)).Initialize();
            }
            logger.Log("Bootstrapper sequence completed", Category.Debug, Priority.Low);
        }

        /// <summary>Registers the library's own services; the program registers its own first.</summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<ILoggerFacade>(LoggerFacade);
            Container.RegisterInstance<IModuleCatalog>(GetModuleCatalog());
            Container.RegisterType<IServiceLocator, UnityServiceLocatorAdapter>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
        }
    }
}
