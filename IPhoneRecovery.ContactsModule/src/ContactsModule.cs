/*
 * Registers the contacts feature's service, views and view models with the Unity container when
 * the module is initialized. The module keeps the container and region manager it is constructed
 * with. Initialize calls the registration method, which maps each interface to its concrete class
 * with a container-controlled lifetime, so each resolve from this container returns one shared
 * instance.
 */
using IPhoneRecovery.Infrastructure;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.ContactsModule.ContactsButton;
using IPhoneRecovery.ContactsModule.ContactsList;
using IPhoneRecovery.ContactsModule.Services;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

namespace IPhoneRecovery.ContactsModule
{
    public class ContactsModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;

        public ContactsModule(IUnityContainer container, IRegionManager regionManager)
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
            //后台服务
            container.RegisterType<IContactsService, ContactsService>(new ContainerControlledLifetimeManager());

            // Registering only records the mappings. No view or view model is created until it is
            // first resolved, and after that the same instance is reused for later resolves.
            container.RegisterType<IContactsButtonView, ContactsButtonView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IContactsButtonViewModel, ContactsButtonViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<IContactsListView, ContactsListView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IContactsListViewModel, ContactsListViewModel>(new ContainerControlledLifetimeManager());
        }
    }
}
