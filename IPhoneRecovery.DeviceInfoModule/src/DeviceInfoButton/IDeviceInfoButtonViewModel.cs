/*
 * View model side of the button pair, keeping a reference back to its view.
 */
namespace IPhoneRecovery.DeviceInfoModule.DeviceInfoButton
{
    public interface IDeviceInfoButtonViewModel
    {
        IDeviceInfoButtonView View { get; set; }
    }
}
