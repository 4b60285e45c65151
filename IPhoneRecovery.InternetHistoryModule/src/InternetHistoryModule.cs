/*
 * Registers this module's history service and its button and list views and view models with the
 * Unity container when the module framework calls Initialize. Each one uses
 * ContainerControlledLifetimeManager, so every later resolve of an interface returns the same
 * single instance. That sharing lets the recovery service, which resolves the list view model and
 * button view elsewhere, fill the same objects the screen displays.
 */
using IPhoneRecovery.InternetHistoryModule.Services;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

using IPhoneRecovery.InternetHistoryModule.InternetHistoryButton;
using IPhoneRecovery.InternetHistoryModule.InternetHistoryList;

namespace IPhoneRecovery.InternetHistoryModule
{
    public class InternetHistoryModule : IModule
    {
        /// <summary>
        /// Container that receives the registrations; it is injected by the framework along with
        /// the region manager.
        /// </summary>
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;

        public InternetHistoryModule(IUnityContainer container, IRegionManager regionManager)
        {
            this.container = container;
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            RegisterViewsAndServices();
        }

        //-----------------------------------------------------
        // Protected methods
        //-----------------------------------------------------
        #region Protected methods

        protected void RegisterViewsAndServices()
        {
            // The service is a singleton, so its per-run counters live in one shared instance.
            this.container.RegisterType<IInternetHistoryService, InternetHistoryService>(new ContainerControlledLifetimeManager());

            // Register the button view and its view model for the module
            this.container.RegisterType<IInternetHistoryButtonView, InternetHistoryButtonView>(new ContainerControlledLifetimeManager());
            this.container.RegisterType<IInternetHistoryButtonViewModel, InternetHistoryButtonViewModel>(new ContainerControlledLifetimeManager());

            // Register the list view for the module
            this.container.RegisterType<IInternetHistoryListView, InternetHistoryListView>(new ContainerControlledLifetimeManager());

            // Register the list view model for the module
            this.container.RegisterType<IInternetHistoryListViewModel, InternetHistoryListViewModel>(new ContainerControlledLifetimeManager());
        }

        #endregion Protected methods
    }
}
