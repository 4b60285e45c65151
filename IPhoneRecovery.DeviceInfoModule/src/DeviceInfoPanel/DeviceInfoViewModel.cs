/*
 * Holds the device that the panel shows and sets itself as the view's Model, which makes it the
 * view's DataContext. Setting DeviceInfo always raises PropertyChanged for "DeviceInfo" so
 * bindings refresh, even when the same instance is assigned again.
 */
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Models;

namespace IPhoneRecovery.DeviceInfoModule.DeviceInfoPanel
{
    /// <summary>
    /// View model of the device information panel: the device it shows.
    /// </summary>
    public class DeviceInfoViewModel : BaseNotifyPropertyChanged, IDeviceInfoViewModel
    {
        private IDeviceInfo deviceInfo;

        public DeviceInfoViewModel(IDeviceInfoView view)
        {
            View = view;
            View.Model = this;
        }

        public IDeviceInfoView View { get; set; }

        public IDeviceInfo DeviceInfo
        {
            get { return deviceInfo; }
            set
            {
                deviceInfo = value;
                OnPropertyChanged("DeviceInfo");
            }
        }
    }
}
