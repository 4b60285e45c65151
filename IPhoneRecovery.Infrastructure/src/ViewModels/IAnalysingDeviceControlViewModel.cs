/*
 * Exposes its view, a settable double Percentage and a Remains string for the analysing screen.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IAnalysingDeviceControlViewModel
    {
        IAnalysingDeviceControlView View { get; }
        double Percentage { get; set; }
        string Remains { get; set; }
    }
}
