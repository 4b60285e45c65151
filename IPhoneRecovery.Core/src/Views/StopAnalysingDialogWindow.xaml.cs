/*
 * Confirmation dialog for stopping a device analysis. OK stops the backup being created for the
 * connected device and hides the dialog, while Cancel publishes an analytics event and hides it
 * without stopping anything. ShowDialog makes the shell window the owner before opening modally.
 */
using System.Windows;
using IPhoneRecovery.Infrastructure.Services;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for StopAnalysingDialogWindow.xaml
    /// </summary>
    public partial class StopAnalysingDialogWindow : DialogCustomWindow
    {
        public StopAnalysingDialogWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var connectedDeviceProvider = ServiceLocator.Current.GetInstance<IConnectedDeviceProvider>();
            // The stop request goes out before Hide, so it is made while the dialog is still on
            // screen.
            connectedDeviceProvider.StopCreatingBackupForConnectedDevice();
            Hide();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            var analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
            analyticsApi.PublishButtonEvent("Stop analysing device");
            Hide();
        }

        // adding skin dictionary
        private void ScanningDialogWindowUserControlView_OnLoaded(object sender, System.EventArgs e)
        {
            var changeSkinManager = ServiceLocator.Current.GetInstance<IChangeSkinManager>();
            changeSkinManager.AddSkinResource(ScanningDialogWindowUserControlView);
        }

        /// <summary>
        /// Declared with new, so only calls typed as this class set the shell window as owner; the
        /// base result is passed back unchanged.
        /// </summary>
        public new bool? ShowDialog()
        {
            Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            return base.ShowDialog();
        }

    }
}
