/*
 * Exposes its view and a double Percentage for the exporting dialog.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IExportingDialogWindowViewModel
    {
        IExportingDialogWindowView View { get; }
        double Percentage { get; set; }
    }
}
