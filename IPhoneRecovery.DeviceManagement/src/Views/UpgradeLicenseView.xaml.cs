/*
 * Code-behind for the upgrade offer page. Buy now opens the discounted purchase URL from the
 * configuration through HyperlinkUtils. Activate switches the licence window to the
 * TrialDownloadActivationCode state. Continue stores "ContinueWithFamily" in LastAction and then
 * hides the window, so whoever showed the window can read the choice afterwards. When the control
 * is initialized, its root element is added to the skin manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.DeviceManagement.Views
{
    /// <summary>
    /// Upgrade offer when the device slots are used. LastAction tells the caller what was chosen:
    /// "ContinueWithFamily" goes on with the current licence.
    /// </summary>
    public partial class UpgradeLicenseView : UserControl, IUpgradeLicenseView
    {
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;

        public UpgradeLicenseView(IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow, IChangeSkinManager changeSkinManager, IApplicationConfigurationLoader applicationConfigurationLoader)
        {
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.deviceLicenceManagementMainWindow = deviceLicenceManagementMainWindow;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
        }

        public string LastAction { get; set; }

        void BuyNowButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Opening the link is queued on the dispatcher, so the click handler returns first.
            // The URL is read from the configuration at click time.
            Dispatcher.BeginInvoke(new Action(() => HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl)));
        }

        void ActivateButton_OnClick(object sender, RoutedEventArgs e)
        {
            deviceLicenceManagementMainWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.TrialDownloadActivationCode);
        }

        void ContinueButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Set before Hide so the choice is already stored when the window is hidden.
            LastAction = "ContinueWithFamily";
            deviceLicenceManagementMainWindow.Hide();
        }

        private void UpgradeLicenseView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(UpgradeLicenseUserControl);
        }
    }
}
