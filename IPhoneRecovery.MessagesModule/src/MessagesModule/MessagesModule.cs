/*
 * Registers the messages service, the three database processors, and the button and list views
 * with their view models in the Unity container when the module loader calls Initialize. Every
 * registration uses ContainerControlledLifetimeManager, so each interface resolves to one shared
 * instance per container.
 */
using Microsoft.Practices.Unity;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using IPhoneRecovery.MessagesModule.Services;
using IPhoneRecovery.MessagesModule.MessagesButton;
using IPhoneRecovery.MessagesModule.MessagesList;

namespace IPhoneRecovery.MessagesModule
{
    // This is your custom module. Since custom modules will be loaded
    // using Unity, you have to add your dependencies as constructor requirements
    public class MessagesModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;

        /// <summary>
        /// Unity supplies the container and region manager through this constructor when it builds
        /// the module.
        /// </summary>
        public MessagesModule(IUnityContainer container, IRegionManager regionManager)
        {
            this.container = container;
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            RegisterViewsAndServices();
        }

        protected void RegisterViewsAndServices()
        {
            // Every resolve of IMessagesService returns the same object, so any state it holds is
            // shared by all callers.
            container.RegisterType<IMessagesService, MessagesService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMessagesIOS4Processor, MessagesIOS4DBProcessor>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMessagesIOS56Processor, MessagesIOS56DBProcessor>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMessagesIOS78Processor, MessagesIOS78DBProcessor>(new ContainerControlledLifetimeManager());

            // Views and view models are singletons as well, so the same view instance is returned
            // on every resolve rather than a new one.
            container.RegisterType<IMessagesButtonView, MessagesButtonView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMessagesButtonViewModel, MessagesButtonViewModel>(new ContainerControlledLifetimeManager());

            container.RegisterType<IMessagesListView, MessagesListView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMessagesListViewModel, MessagesListViewModel>(new ContainerControlledLifetimeManager());
        }
    }
}
