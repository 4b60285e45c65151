/*
 * Holds a double Percentage and its view, and that view exposes this model in turn.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IFourthExportToDeviceViewModel
    {
        double Percentage { get; set; }
        IFourthExportToDeviceView View { get; }
    }
}
