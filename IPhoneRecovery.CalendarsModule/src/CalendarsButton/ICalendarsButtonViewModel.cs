/*
 * Calendar button view model contract; it exposes its paired view read-only, unlike the view's
 * settable Model.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

namespace IPhoneRecovery.CalendarsModule.CalendarsButton
{ 
    public interface ICalendarsButtonViewModel
    {
        ICalendarsButtonView View { get; }
    }
}
