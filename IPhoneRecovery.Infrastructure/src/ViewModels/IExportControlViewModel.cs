/*
 * Exposes its view and a settable flag for the export control's visibility.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IExportControlViewModel
    {
        IExportControlView View { get; }
        bool IsVisible { get; set; }
    }
}
