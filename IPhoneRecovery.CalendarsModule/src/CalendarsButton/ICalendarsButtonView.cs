/*
 * Calendar button view contract: an IButtonView that holds a settable view model.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.CalendarsModule.CalendarsButton
{ 
    public interface ICalendarsButtonView : IButtonView
    {
        ICalendarsButtonViewModel Model { get; set; }
    }
}
