/*
 * Shows a licensing prompt in one of two modes chosen by IsEnterpriseDialogWindows, which has to
 * be set before ShowDialog is called. In Enterprise mode it says the device is not assigned.
 * Comparing allowed and registered device counts, it then either asks the user to buy Enterprise
 * and hides OK, or offers to assign the device and shows how many licences would remain. In the
 * other mode it asks the user to buy the full version. The OK, Activate and Buy handlers read the
 * same flag to assign the device and export, to open the licence window on the matching page, or
 * to open the matching buy link.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.DeviceManagement;
using IPhoneRecovery.DeviceManagement.Views;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Software In Trial Dialog Window
    /// </summary>
    public partial class SoftwareInTrialDialogWindow : DialogCustomWindow
    {
        /// <summary>
        /// This will be enterprise window
        /// </summary>
        public bool IsEnterpriseDialogWindows { get; set; }

        /// <summary>
        /// Skeliton of Software In Trial Dialog Window
        /// </summary>
        public SoftwareInTrialDialogWindow()
            : base()
        {
            InitializeComponent();
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        /// <summary>
        /// OK button click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            // Only Enterprise mode acts on OK: it assigns the device and then opens the export
            // dialog modally. In the other mode OK is labelled Cancel and only hides the window.
            if (IsEnterpriseDialogWindows)
            {
                var deviceLicenseManagementService = ServiceLocator.Current.GetInstance<IDeviceLicenseManagementService>();
                deviceLicenseManagementService.AssignDeviceAction();
                var exportDialogWindowViewModel = ServiceLocator.Current.GetInstance<IExportDialogWindowViewModel>();
                exportDialogWindowViewModel.View.ShowDialog();
            }
        }

        /// <summary>
        /// Shows the dialog
        /// </summary>
        public void ShowDialog()
        {
            // Labels and text are rebuilt per mode on every call. OK visibility is changed only in
            // Enterprise mode, so the other mode keeps whatever visibility OK last had.
            Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            var inlineCollection = MainTextBlock.Inlines;
            inlineCollection.Clear();
            if (IsEnterpriseDialogWindows)
            {
                ActivateButton.Content = (string)FindResource("CommonUpgrade");

                var applicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();
                // The licence mode's enum value, cast to int, is used as the number of allowed
                // devices. RegisteredDeviceCount is nullable.
                int allowedDevices = (int)applicationSettings.LicenseMode;
                int? registeredDevices = applicationSettings.RegisteredDeviceCount;

                inlineCollection.Add(new Run((string)FindResource("SoftwareInTrialDialogWindowDeviceNotAssignedPart1") + " "));
                inlineCollection.Add(new Run((string)FindResource("SoftwareInTrialDialogWindowDeviceNotAssignedPart2")) { Foreground = Brushes.Red });
                inlineCollection.Add(new Run((string)FindResource("SoftwareInTrialDialogWindowDeviceNotAssignedPart3")));
                inlineCollection.Add(new LineBreak());

                // Comparing an int with a null int? gives false, so a null count takes the assign
                // branch. Example: with 5 allowed and 5 registered, no slot is left, so the
                // purchase text shows and OK is hidden.
                if (allowedDevices == registeredDevices)
                {
                    inlineCollection.Add(new Run((string)FindResource("SoftwareInTrialDialogWindowDeviceNotAssignedPleasePurchaseEnterprisePart1")));
                    inlineCollection.Add(new LineBreak());
                    inlineCollection.Add(new Run((string)FindResource("SoftwareInTrialDialogWindowDeviceNotAssignedPleasePurchaseEnterprisePart2")));
                    OkButton.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Example: with 5 allowed and 3 registered, the counts differ, so the user is
                    // asked to assign and OK is relabelled Assign.
                    inlineCollection.Add(new Run((string)FindResource("SoftwareInTrialDialogWindowDeviceNotAssignedPleaseAssignDevice")));
                    
                    inlineCollection.Add(new LineBreak());
                    if (registeredDevices.HasValue)
                    {
                        // Gives the licences left after this device is assigned. With 5 allowed
                        // and 2 registered: 5 - 2 - 1 = 2. This line is skipped when the count is
                        // null.
                        int newRegisteredDevices = allowedDevices - registeredDevices.Value - 1; 
                        inlineCollection.Add(new Run(String.Format((string)FindResource("SoftwareInTrialDialogWindowDeviceNotAssignedYouWillHaveXRemainingLicenses"), newRegisteredDevices)));
                    }

                    OkButton.Visibility = Visibility.Visible;
                    OkButton.Content = (string)FindResource("CommonAssign");
                }
            }
            else
            {
                // Non-Enterprise text: the second part is drawn in red and followed by a period,
                // and the Activate and OK buttons read Activate and Cancel.
                inlineCollection.Add(new Run((string)FindResource("SoftwareInTrialDialogWindowYouAreInTrialModePleasePurchaseFullVersionPart1") + " "));
                inlineCollection.Add(new Run((string)FindResource("SoftwareInTrialDialogWindowYouAreInTrialModePleasePurchaseFullVersionPart2")) { Foreground = Brushes.Red });
                inlineCollection.Add(new Run("."));
                inlineCollection.Add(new LineBreak());
                inlineCollection.Add(new Run((string)FindResource("SoftwareInTrialDialogWindowYouAreInTrialModePleasePurchaseFullVersionPart3")));
                inlineCollection.Add(new LineBreak());

                ActivateButton.Content = (string)FindResource("CommonActivate");
                OkButton.Content = (string)FindResource("CommonCancel");
            }

            base.ShowDialog();
        }

        /// <summary>
        /// Once loaded, the named view is passed to the skin manager's AddSkinResource.
        /// </summary>
        private void ScanningDialogWindowUserControlView_OnLoaded(object sender, EventArgs e)
        {
            var changeSkinManager = ServiceLocator.Current.GetInstance<IChangeSkinManager>();
            changeSkinManager.AddSkinResource(ScanningDialogWindowUserControlView);
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            // Enterprise mode opens the licence window on its UpdateToEnterprise page. Otherwise
            // the trial licence view's free-trial button is hidden first and the window opens on
            // its TrialLicense page. In both cases the window is then shown modally, owned by the
            // shell.
            var deviceLicenceManagementMainWindow = ServiceLocator.Current.GetInstance<IDeviceLicenceManagementMainWindow>();
            if (IsEnterpriseDialogWindows)
            {
                deviceLicenceManagementMainWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.UpdateToEnterprise);
            }
            else
            {
                var trialLicenseView = ServiceLocator.Current.GetInstance<ITrialLicenseView>();
                trialLicenseView.HideFreeTrialButton();

                deviceLicenceManagementMainWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.TrialLicense);
            }
            ((Window)deviceLicenceManagementMainWindow).Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            deviceLicenceManagementMainWindow.ShowDialog();
        }

        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog is hidden and the analytics event is published before the URL is
                // chosen. Any exception in this block is caught and ignored, and the remaining
                // steps are skipped.
                this.Hide();
                var analyticsService = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                analyticsService.PublishButtonEvent("Buy now - family");

                var applicationConfigurationLoader = ServiceLocator.Current.GetInstance<IApplicationConfigurationLoader>();
                var applicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();
                string url = String.Empty;
                // Enterprise mode uses the discounted Enterprise buy URL, and the other mode uses
                // the family buy URL.
                if (IsEnterpriseDialogWindows)
                {
                    url = applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl;
                }
                else
                {
                    url = applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl;
                }

                // Opening the link is queued on the dispatcher, while ActivateOrUpgrade on the
                // shell is called directly within this handler.
                Dispatcher.BeginInvoke(new Action(() => HyperlinkUtils.ExecuteHyperlink(url)));
                var mainView = ServiceLocator.Current.GetInstance<IShellView>();
                mainView.ActivateOrUpgrade();
            }
            catch (Exception)
            {
            }
        }
    }
}
