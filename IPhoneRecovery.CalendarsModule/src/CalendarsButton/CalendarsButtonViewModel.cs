/*
 * Pairs the calendar button view with this model: the constructor stores the injected view and the
 * region manager, then points the view's Model back at this instance.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;
using IPhoneRecovery.CalendarsModule.CalendarsList;

namespace IPhoneRecovery.CalendarsModule.CalendarsButton
{
    public class CalendarsButtonViewModel : ICalendarsButtonViewModel
    {

        private readonly IRegionManager regionManager;

        public CalendarsButtonViewModel(ICalendarsButtonView view, IRegionManager regionManager)
        {
            this.View = view;
            // The view gets its back-reference here, so any model it reads later is this instance
            // and not null.
            this.View.Model = this;
            this.regionManager = regionManager;
        }

        #region ICalendarsButtonViewModel Members

        public ICalendarsButtonView View { get; set; }

        #endregion

    }
}
