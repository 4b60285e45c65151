/*
 * The device information panel. Its Model is its DataContext, so the XAML bindings resolve against
 * the view model, and the getter returns null when the DataContext is some other type.
 */
using System.Windows.Controls;

namespace IPhoneRecovery.DeviceInfoModule.DeviceInfoPanel
{
    /// <summary>
    /// Interaction logic for DeviceInfoView.xaml
    /// </summary>
    public partial class DeviceInfoView : UserControl, IDeviceInfoView
    {
        public DeviceInfoView()
        {
            InitializeComponent();
        }

        public IDeviceInfoViewModel Model
        {
            get { return DataContext as IDeviceInfoViewModel; }
            set { DataContext = value; }
        }
    }
}
