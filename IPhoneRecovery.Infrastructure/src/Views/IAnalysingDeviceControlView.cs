/*
 * Pairs with its view model through Model and takes device details through RefreshDeviceInfo.
 */
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Models;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IAnalysingDeviceControlView
    {
        IAnalysingDeviceControlViewModel Model { get; set; }
        void RefreshDeviceInfo(IDeviceInfo deviceInfo);
    }
}
