/*
 * Exposes only its view, and that view exposes this model in turn.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IConfirmationDialogViewModel
    {
        IConfirmationDialogView View { get; }
    }
}
