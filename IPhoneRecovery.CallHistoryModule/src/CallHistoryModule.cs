/*
 * Registers the module's call-history service, its button view and view model, and its list view
 * and view model with the Unity container when the module initializes. Each mapping is a
 * container-wide singleton. Resolving the button view model therefore hands its constructor the
 * one registered button view, and later resolutions return the same objects. No view is placed in
 * a region here; the region manager is only stored.
 */
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using IPhoneRecovery.CallHistoryModule.CalendarsButton;
using IPhoneRecovery.CallHistoryModule.CalendarsList;
using IPhoneRecovery.CallHistoryModule.CallHistoryButton;
using IPhoneRecovery.CallHistoryModule.CallHistoryList;
using IPhoneRecovery.CallHistoryModule.Services;

namespace IPhoneRecovery.CallHistoryModule
{
    public class CallHistoryModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;

        public CallHistoryModule(IUnityContainer container, IRegionManager regionManager)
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
            // ContainerControlledLifetimeManager makes the container create one instance per
            // mapping on first resolve and return that instance on every later resolve.
            container.RegisterType<ICallHistoryService, CallHistoryService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICallHistoryButtonView, CallHistoryButtonView>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICallHistoryButtonViewModel, CallHistoryButtonViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICallHistoryListView, CallHistoryListView>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICallHistoryListViewModel, CallHistoryListViewModel>(new ContainerControlledLifetimeManager());

        }
    }
}
