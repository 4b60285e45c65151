/*
 * Exposes only its view; the selection flag and the activation calls are declared on the view.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IRecoveryFromButtonsPanelControlViewModel
    {
        IRecoveryFromButtonsPanelControlView View { get; }
    }
}
