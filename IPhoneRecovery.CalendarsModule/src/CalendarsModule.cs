/*
 * Registers the calendar module's service, button view and model, and list view and model with the
 * Unity container when the module is initialized. Each registration uses a
 * ContainerControlledLifetimeManager, so every resolve of an interface returns the same instance.
 * The service locator lookups in CalendarsService therefore reach the same list model and button
 * view that the UI displays.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using IPhoneRecovery.CalendarsModule.CalendarsButton;
using IPhoneRecovery.CalendarsModule.Services;
using IPhoneRecovery.CalendarsModule.CalendarsList;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;

namespace IPhoneRecovery.CalendarsModule
{
    public class CalendarsModule : IModule
    {
        private readonly IUnityContainer container;
        private readonly IRegionManager regionManager;

        public CalendarsModule(IUnityContainer container,IRegionManager regionManager)
        {
            this.container = container;
            this.regionManager = regionManager;
        }

        public void Initialize()
        {
            // Initialize does nothing beyond registration, so every type must be registered before
            // anything resolves these interfaces.
            RegisterViewsAndServices();
        }

        protected void RegisterViewsAndServices()
        {
            // Singleton lifetime matters: CalendarsService resolves the list model and button view
            // on each run and expects the shared instances shown on screen, not fresh copies.
            this.container.RegisterType<ICalendarsService, CalendarsService>(new ContainerControlledLifetimeManager());

            this.container.RegisterType<ICalendarsButtonView, CalendarsButtonView>(new ContainerControlledLifetimeManager());
            this.container.RegisterType<ICalendarsButtonViewModel, CalendarsButtonViewModel>(new ContainerControlledLifetimeManager());

            this.container.RegisterType<ICalendarsListView, CalendarsListView>(new ContainerControlledLifetimeManager());
            this.container.RegisterType<ICalendarsListViewModel, CalendarsListViewModel>(new ContainerControlledLifetimeManager());
        }
    }
}
