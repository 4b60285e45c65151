/*
 * Code-behind for the reactivation page, where each button calls the licence window. Reactivate
 * passes the current and new password boxes to DNA_Reactivate. Forgot password calls
 * DNA_SendPassword and sends nothing from the page. Cancel shows the ReActivationCancel state.
 * When the control is initialized, its root element is added to the skin manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.DeviceManagement.Views
{
    /// <summary>
    /// Shown when the DNA query asks for reactivation: the password (and a new one) go to
    /// DNA_Reactivate; a forgotten password is sent by DNA_SendPassword.
    /// </summary>
    public partial class ReactivationView : UserControl, IReactivationView
    {
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow;

        public ReactivationView(IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow, IChangeSkinManager changeSkinManager)
        {
            // Set ahead of InitializeComponent, since the Initialized handler that reads it may
            // run while the XAML loads.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.deviceLicenceManagementMainWindow = deviceLicenceManagementMainWindow;
        }

        void ReactivateButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Both passwords are passed exactly as typed, without trimming.
            deviceLicenceManagementMainWindow.DNA_Reactivate(PasswordBox.Password, NewPasswordBox.Password);
        }

        void ForgotPasswordButton_OnClick(object sender, RoutedEventArgs e)
        {
            deviceLicenceManagementMainWindow.DNA_SendPassword();
        }

        void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            deviceLicenceManagementMainWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.ReActivationCancel);
        }

        private void ReactivationView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(ReactivationUserControl);
        }
    }
}
