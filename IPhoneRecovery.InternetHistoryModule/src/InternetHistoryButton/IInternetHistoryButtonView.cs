/*
 * Declares the button view contract, which extends IButtonView and exposes the view model paired
 * with it.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.InternetHistoryModule.InternetHistoryButton
{
    public interface IInternetHistoryButtonView : IButtonView
    {
        IInternetHistoryButtonViewModel Model { get; set; }
    }
}
