/*
 * Lets the button view and its view model reference each other.
 */
namespace IPhoneRecovery.DeviceInfoModule.DeviceInfoButton
{
    public interface IDeviceInfoButtonView
    {
        IDeviceInfoButtonViewModel Model { get; set; }
    }
}
