/*
 * Declares the button view model contract, which exposes the view it is bound to.
 */
namespace IPhoneRecovery.InternetHistoryModule.InternetHistoryButton
{
    public interface IInternetHistoryButtonViewModel
    {
        IInternetHistoryButtonView View { get; }
    }
}
