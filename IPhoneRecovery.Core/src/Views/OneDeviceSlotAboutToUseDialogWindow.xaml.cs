/*
 * Modal dialog asking whether to use one of the licence's device slots for the connected device
 * before recovery starts. ShowDialog rebuilds the message from resource strings each time and adds
 * how many slots would be left once this one is used. Yes assigns the device, switches the display
 * mode to Physical and then runs the pending recovery, while No runs that recovery without
 * assigning. The service's IsRecoveryFromDevice flag decides whether recovery comes from the
 * device or from a backup.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for OneDeviceSlotAboutToUseDialogWindow.xaml
    /// </summary>
    public partial class OneDeviceSlotAboutToUseDialogWindow : DialogCustomWindow, IOneDeviceSlotAboutToUseDialogWindow
    {
        private readonly IRegionManager regionManager;
        private readonly IRecoveryFromButtonsPanelControlView recoveryFromButtonsPanelView;
        private readonly IBlankScreenControlView blankScreenControlView;
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;
        private readonly IApplicationSettings applicationSettings;
        private readonly IConnectedDeviceProvider connectedDeviceProvider;

        public OneDeviceSlotAboutToUseDialogWindow(IDeviceLicenseManagementService deviceLicenseManagementService,
            IApplicationSettings applicationSettings,
            IConnectedDeviceProvider connectedDeviceProvider, IRegionsService regionsService)
        {
            InitializeComponent();
            this.applicationSettings = applicationSettings;
            this.deviceLicenseManagementService = deviceLicenseManagementService;
            this.connectedDeviceProvider = connectedDeviceProvider;
            regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            recoveryFromButtonsPanelView = ServiceLocator.Current.GetInstance<IRecoveryFromButtonsPanelControlViewModel>().View;
            blankScreenControlView = ServiceLocator.Current.GetInstance<IBlankScreenControlView>();
            LanguagesManager.SetLanguageDictionary(Resources);
        }

        /// <summary>
        /// Declared with new, so a call through a base-typed reference skips the owner and text
        /// setup below.
        /// </summary>
        public new void ShowDialog()
        {
            Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();

            #region fill text fields in text block
            var mainTextInlineCollection = MainTextBlock.Inlines;
            // Clearing first stops text from an earlier showing being appended again.
            mainTextInlineCollection.Clear();

            // FindResource throws when a key is missing, so each of these resource keys must exist
            // in this window's resources.
            mainTextInlineCollection.Add(new Run(((string)FindResource("OneDeviceSlotAboutToUseDialogWindowMainTextPart1"))));
            mainTextInlineCollection.Add(new LineBreak());
            mainTextInlineCollection.Add(new Run(((string)FindResource("OneDeviceSlotAboutToUseDialogWindowMainTextPart2"))));
            mainTextInlineCollection.Add(new LineBreak());
            var licenceId = (int)applicationSettings.LicenseMode;
            var registeredDeviceCount = applicationSettings.RegisteredDeviceCount;
            // With no registered count, the remaining-slots sentence is left out.
            if (registeredDeviceCount != null)
            {
                // Slots left once this device is added: the enum's integer minus the registered
                // count minus one, so 5 and 2 gives 2.
                var devicesCountLeft = licenceId - (int)registeredDeviceCount - 1;
                mainTextInlineCollection.Add(new Run(String.Format(((string)FindResource("OneDeviceSlotAboutToUseDialogWindowMainTextPart3")), (
                    devicesCountLeft))));
            }
            #endregion
            base.ShowDialog();
        }

        // Button handlers
        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Hidden rather than closed, so the same window can be shown again.
            Hide();
            // The device is assigned and the mode set to Physical before recovery runs, so the
            // recovery call sees both.
            deviceLicenseManagementService.AssignDeviceAction();
            deviceLicenseManagementService.CurrentDeviceDisplayMode = DeviceDisplayMode.Physical;
            if (deviceLicenseManagementService.IsRecoveryFromDevice)
                deviceLicenseManagementService.RecoverFromDevice();
            else deviceLicenseManagementService.RecoverFromBackup();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            
            // Runs the same recovery as Yes, but assigns no slot and leaves the display mode
            // unchanged.
            Hide();
            if (deviceLicenseManagementService.IsRecoveryFromDevice)
                deviceLicenseManagementService.RecoverFromDevice();
            else deviceLicenseManagementService.RecoverFromBackup();
        }

        // adding skin dictionary
        private void ScanningDialogWindowUserControlView_OnLoaded(object sender, EventArgs e)
        {
            var changeSkinManager = ServiceLocator.Current.GetInstance<IChangeSkinManager>();
            changeSkinManager.AddSkinResource(ScanningDialogWindowUserControlView);
        }

        /// <summary>
        /// Explicit interface member that forwards to the window's own Hide.
        /// </summary>
        void IOneDeviceSlotAboutToUseDialogWindow.Hide()
        {
            Hide();
        }
    }
}
