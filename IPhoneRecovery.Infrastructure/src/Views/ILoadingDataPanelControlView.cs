/*
 * Only links back to its progress view model through Model.
 */
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface ILoadingDataPanelControlView
    {
        ILoadingDataPanelControlViewModel Model { get; set; }
    }
}
