/*
 * Exposes only its view, which points back to this model.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface ITopMainPanelControlViewModel
    {
        ITopMainPanelControlView View { get; }
    }
}
