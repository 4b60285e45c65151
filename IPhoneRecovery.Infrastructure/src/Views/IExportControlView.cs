/*
 * Only links back to its view model through a settable Model.
 */
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IExportControlView
    {
        IExportControlViewModel Model { get; set; }
    }
}
