/*
 * Code-behind for the retail activation code page. Every text change runs the code check again, so
 * Activate is enabled only while the trimmed text passes. On click, the code is trimmed and
 * lower-cased, then checked again. If it passes, the code and its provider go to the licence
 * window's UpdateLicenseMode. When the control is initialized, its root element is added to the
 * skin manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DeviceManagement.Utils;

namespace IPhoneRecovery.DeviceManagement.Views
{
    /// <summary>
    /// Activation code entry for retail builds, and for a licence bought from the slot dialogs.
    /// </summary>
    public partial class RetailActivationCodeView : UserControl, IRetailActivationCodeView
    {
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow;

        public RetailActivationCodeView(IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow, IChangeSkinManager changeSkinManager)
        {
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.deviceLicenceManagementMainWindow = deviceLicenceManagementMainWindow;
        }

        void ActivationCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string codeProvider;
            // The provider found here is thrown away; only the pass or fail result sets the
            // button.
            ActivateButton.IsEnabled = LicenseUtils.IsActivationCodeValidFromValidProvider(ActivationCodeTextBox.Text.Trim(), out codeProvider);
        }

        void ActivateButton_OnClick(object sender, RoutedEventArgs e)
        {
            string activationCode = ActivationCodeTextBox.Text.Trim().ToLower();
            string codeProvider;
            // The code is checked again because the click uses the lower-cased text; a failing
            // code does nothing.
            if (LicenseUtils.IsActivationCodeValidFromValidProvider(activationCode, out codeProvider))
            {
                deviceLicenceManagementMainWindow.UpdateLicenseMode(activationCode, codeProvider);
            }
        }

        private void RetailActivationCodeView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(RetailActivationCodeUserControl);
        }
    }
}
