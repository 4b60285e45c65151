/*
 * Code-behind for the activation code page reached from the trial page. Typing checks the trimmed
 * code again and enables or disables Activate. Clicking lower-cases the code and checks it once
 * more, then passes the code and its provider to UpdateLicenseMode. Cancel shows the
 * TrialDownloadActivationCodeCancel state. When the control is initialized, its root element is
 * added to the skin manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DeviceManagement.Utils;

namespace IPhoneRecovery.DeviceManagement.Views
{
    /// <summary>
    /// Activation code entry reached from the trial page; Cancel goes back to it.
    /// </summary>
    public partial class TrialActivationCodeView : UserControl, ITrialActivationCodeView
    {
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow;

        public TrialActivationCodeView(IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow, IChangeSkinManager changeSkinManager)
        {
            // Assigned before InitializeComponent, because the Initialized handler that uses it
            // may fire while the XAML loads.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.deviceLicenceManagementMainWindow = deviceLicenceManagementMainWindow;
        }

        void ActivationCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string codeProvider;
            ActivateButton.IsEnabled = LicenseUtils.IsActivationCodeValidFromValidProvider(ActivationCodeTextBox.Text.Trim(), out codeProvider);
        }

        void ActivateButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The code is lower-cased only here, so the code sent on is lower case even if it was
            // typed otherwise.
            string activationCode = ActivationCodeTextBox.Text.Trim().ToLower();
            string codeProvider;
            // An invalid code leaves the page as it is and shows no message.
            if (LicenseUtils.IsActivationCodeValidFromValidProvider(activationCode, out codeProvider))
            {
                deviceLicenceManagementMainWindow.UpdateLicenseMode(activationCode, codeProvider);
            }
        }

        void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            deviceLicenceManagementMainWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.TrialDownloadActivationCodeCancel);
        }

        private void TrialActivationCodeView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(TrialActivationCodeUserControl);
        }
    }
}
