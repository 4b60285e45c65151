/*
 * Interface for the call history button view model, which exposes only its linked button view.
 */
namespace IPhoneRecovery.CallHistoryModule.CalendarsButton
{
    public interface ICallHistoryButtonViewModel
    {
        ICallHistoryButtonView View { get; }
    }
}
