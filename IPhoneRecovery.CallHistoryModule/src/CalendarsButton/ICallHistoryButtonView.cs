/*
 * Interface for the call history button view, which also holds its view model.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.CallHistoryModule.CalendarsButton
{
    public interface ICallHistoryButtonView : IButtonView
    {
        ICallHistoryButtonViewModel Model { get; set; }
    }
}
