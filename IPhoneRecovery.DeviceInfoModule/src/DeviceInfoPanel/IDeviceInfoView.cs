/*
 * Panel view contract; ActivateView uses its type name to find the view in the shell region.
 */
namespace IPhoneRecovery.DeviceInfoModule.DeviceInfoPanel
{
    public interface IDeviceInfoView
    {
        IDeviceInfoViewModel Model { get; set; }
    }
}
