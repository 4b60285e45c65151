namespace IPhoneRecovery.DeviceInfoModule.DeviceInfoButton
{
    /// <summary>
    /// View model behind the device information button; it only ties itself to the view.
    /// </summary>
    public class DeviceInfoButtonViewModel : IDeviceInfoButtonViewModel
    {
        public DeviceInfoButtonViewModel(IDeviceInfoButtonView view)
        {
            View = view;
            View.Model = this;
        }

        public IDeviceInfoButtonView View { get; set; }
    }
}
