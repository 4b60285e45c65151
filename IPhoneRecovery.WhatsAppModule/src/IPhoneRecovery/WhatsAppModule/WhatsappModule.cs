/*
 * Registers the WhatsApp module's service, its button view and view model, and its list view and
 * view model with the Unity container when the module is initialized.
 */
using IPhoneRecovery.WhatsAppModule.Services;
using IPhoneRecovery.WhatsAppModule.WhatsAppButton;
using IPhoneRecovery.WhatsAppModule.WhatsAppList;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

namespace IPhoneRecovery.WhatsAppModule
{
    public class WhatsAppModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;

        public WhatsAppModule(IUnityContainer container, IRegionManager regionManager)
        {
            this.container = container;
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            RegisterViewsAndServices();
        }

        /// <summary>
        /// ContainerControlledLifetimeManager makes each registration a singleton per container, so
        /// every resolve of these five interfaces returns the same instance. Because each view
        /// model's constructor takes its view, resolving a view model also resolves that one shared
        /// view.
        /// </summary>
        protected void RegisterViewsAndServices()
        {
            //Services
            container.RegisterType<IWhatsAppService, WhatsAppService>(new ContainerControlledLifetimeManager());

            //Button View
            container.RegisterType<IWhatsAppButtonView, WhatsAppButtonView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IWhatsAppButtonViewModel, WhatsAppButtonViewModel>(new ContainerControlledLifetimeManager());

            //List View
            container.RegisterType<IWhatsAppListView, WhatsAppListView>(new ContainerControlledLifetimeManager());
            container.RegisterType<IWhatsAppListViewModel, WhatsAppListViewModel>(new ContainerControlledLifetimeManager());

        }
    }
}
