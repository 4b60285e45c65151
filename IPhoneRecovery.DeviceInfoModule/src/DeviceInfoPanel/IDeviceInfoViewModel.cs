/*
 * Panel view model that holds its view and the IDeviceInfo it presents.
 */
using IPhoneRecovery.Models;

namespace IPhoneRecovery.DeviceInfoModule.DeviceInfoPanel
{
    public interface IDeviceInfoViewModel
    {
        IDeviceInfoView View { get; set; }
        IDeviceInfo DeviceInfo { get; set; }
    }
}
