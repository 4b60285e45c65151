/*
 * Code-behind for the activation page. Activate hands the password and the trimmed e-mail to the
 * licence window's DNA_Activate. Cancel asks the window for the ActivationCancel page. When the
 * control is initialized, its root element is added to the skin manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.DeviceManagement.Views
{
    /// <summary>
    /// Shown when the DNA query asks for activation: the password and e-mail go to DNA_Activate.
    /// </summary>
    public partial class ActivationView : UserControl, IActivationView
    {
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow;

        public ActivationView(IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow, IChangeSkinManager changeSkinManager)
        {
            this.changeSkinManager = changeSkinManager;
            // changeSkinManager is assigned before InitializeComponent because the Initialized
            // handler uses it, and that handler can run while the XAML loads.
            InitializeComponent();
            this.deviceLicenceManagementMainWindow = deviceLicenceManagementMainWindow;
        }

        void ActivateButton_OnClick(object sender, RoutedEventArgs e)
        {
            deviceLicenceManagementMainWindow.DNA_Activate(PasswordBox.Password, EmailTextBox.Text.Trim());
        }

        void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            deviceLicenceManagementMainWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.ActivationCancel);
        }

        private void ActivationView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(ActivationUserControl);
        }
    }
}
