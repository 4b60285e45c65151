/*
 * Holds its view, which is settable here and points back to this model.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IMainPageRecoveryViewModel
    {
        IMainPageRecoveryView View { get; set; }
    }
}
