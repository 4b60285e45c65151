/*
 * Has the same shape as the analysing view model: its view, a double Percentage and a Remains
 * string.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface ILoadingDataPanelControlViewModel
    {
        ILoadingDataPanelControlView View { get; }
        double Percentage { get; set; }
        string Remains { get; set; }
    }
}
