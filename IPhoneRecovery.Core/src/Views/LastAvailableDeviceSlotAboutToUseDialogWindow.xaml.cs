/*
 * Asks the user, before the last free device slot is used, whether to assign the connected device,
 * and then starts recovery. ShowDialog builds the message from localized resource parts and picks
 * the Enterprise or non-Enterprise wording and whether the Buy button shows. Yes assigns the
 * device through the licence service, then recovers from the device or from a backup according to
 * the service's IsRecoveryFromDevice flag. No recovers without assigning, except in Enterprise
 * where it only closes. Buy opens a purchase link and then the licence management window, and
 * every button handler hides this window before acting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DeviceManagement;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;


namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// LastAvailableDeviceSlotAboutToUseDialogWindow
    /// </summary>
    public partial class LastAvailableDeviceSlotAboutToUseDialogWindow : DialogCustomWindow, ILastAvailableDeviceSlotAboutToUseDialogWindow
    {
        private readonly IRegionManager regionManager;
        private readonly IRecoveryFromButtonsPanelControlView recoveryFromButtonsPanelView;

        private readonly IBlankScreenControlView blankScreenControlView;
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;
        private readonly IApplicationSettings applicationSettings;
        private readonly IConnectedDeviceProvider connectedDeviceProvider;
        private readonly IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow;
        private readonly IRegionsService regionsService;

        /// <summary>
        /// Skeliton of LastAvailableDeviceSlotAboutToUseDialogWindow
        /// </summary>
        public LastAvailableDeviceSlotAboutToUseDialogWindow(IDeviceLicenseManagementService deviceLicenseManagementService, IApplicationSettings applicationSettings, IConnectedDeviceProvider connectedDeviceProvider, IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow, IRegionsService regionsService)
            : base()
        {
            // InitializeComponent runs first so that MainTextBlock and BuyButton exist, and the
            // language dictionary is set on Resources before any FindResource call in ShowDialog.
            InitializeComponent();
            this.applicationSettings = applicationSettings;
            this.deviceLicenseManagementService = deviceLicenseManagementService;
            this.connectedDeviceProvider = connectedDeviceProvider;
            this.deviceLicenceManagementMainWindow = deviceLicenceManagementMainWindow;
            this.regionsService = regionsService;

            // These three are resolved from the global service locator, while the other
            // dependencies come in through the constructor.
            this.regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            this.recoveryFromButtonsPanelView = ServiceLocator.Current.GetInstance<IRecoveryFromButtonsPanelControlViewModel>().View;

            this.blankScreenControlView = ServiceLocator.Current.GetInstance<IBlankScreenControlView>();

            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        /// <summary>
        /// Shows the dialog
        /// </summary>
        public void ShowDialog()
        {
            // The shell window becomes the owner, so the dialog stays above the main window. The
            // text is cleared and rebuilt on every call, so showing the dialog again does not
            // append a second copy.
            Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            var inlineCollection = MainTextBlock.Inlines;
            inlineCollection.Clear();
            inlineCollection.Add(new Run((string)FindResource("LastAvailableDeviceSlotAboutToUseDialogWindowMainTextPart1")));
            inlineCollection.Add(new LineBreak());

            // Enterprise builds show Part2 and collapse Buy. Every other product type shows Part3
            // and Part4 on separate lines and makes Buy visible, so the button state is set again
            // each time the dialog is shown.
            if (applicationSettings.AppProductType.Equals(AppProductType.Enterprise))
            {
                inlineCollection.Add(new Run((string)FindResource("LastAvailableDeviceSlotAboutToUseDialogWindowMainTextPart2")));
                BuyButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                inlineCollection.Add(new Run((string)FindResource("LastAvailableDeviceSlotAboutToUseDialogWindowMainTextPart3")));
                inlineCollection.Add(new LineBreak());
                inlineCollection.Add(new Run((string)FindResource("LastAvailableDeviceSlotAboutToUseDialogWindowMainTextPart4")));
                BuyButton.Visibility = Visibility.Visible;
            }
            // The window is shown modally, and each button handler below hides it again.
            base.ShowDialog();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // The device is assigned and the display mode is set to FirstTimeConnectedDevice
            // before either recovery call runs.
            this.Hide();
            deviceLicenseManagementService.AssignDeviceAction();
            deviceLicenseManagementService.CurrentDeviceDisplayMode = ApplicationSettings.Licence.DeviceDisplayMode.FirstTimeConnectedDevice;
            if (deviceLicenseManagementService.IsRecoveryFromDevice)
            {
                deviceLicenseManagementService.RecoverFromDevice();
            }
            else
            {
                deviceLicenseManagementService.RecoverFromBackup();
            }
        }

        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            // The link is opened through Dispatcher.BeginInvoke, so it runs after this handler
            // returns. Any exception while resolving the loader or queuing the call is caught and
            // ignored, and the licence window below still opens.
            try
            {

                var applicationConfigurationLoader = ServiceLocator.Current.GetInstance<IApplicationConfigurationLoader>();
                var applicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();
                
                Dispatcher.BeginInvoke(new Action(() => HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl)));

            }
            catch (Exception)
            {
            }

            // The licence management window is switched to its TrialLicense page, this dialog is
            // hidden, and the licence window is then shown modally with the shell as owner.
            deviceLicenceManagementMainWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.TrialLicense);
            this.Hide();
           
            ((Window)deviceLicenceManagementMainWindow).Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            deviceLicenceManagementMainWindow.ShowDialog();
        }


        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            // Declining in Enterprise ends the flow with no recovery. Other product types go on to
            // recover without assigning the device, using the same device-or-backup choice as Yes.
            if (applicationSettings.AppProductType.Equals(AppProductType.Enterprise))
            {
                return;
            }

            if (deviceLicenseManagementService.IsRecoveryFromDevice)
            {
                deviceLicenseManagementService.RecoverFromDevice();
            }
            else
            {
                deviceLicenseManagementService.RecoverFromBackup();
            }
        }

        private void ScanningDialogWindowUserControlView_OnLoaded(object sender, EventArgs e)
        {
            // Once the view has loaded, the named root view is handed to the skin manager's
            // AddSkinResource.
            var changeSkinManager = ServiceLocator.Current.GetInstance<IChangeSkinManager>();
            changeSkinManager.AddSkinResource(ScanningDialogWindowUserControlView);
        }


        /// <summary>
        /// This is an explicit interface implementation, so callers that hold
        /// ILastAvailableDeviceSlotAboutToUseDialogWindow hide the window through it, and it
        /// forwards to Window.Hide.
        /// </summary>
        void ILastAvailableDeviceSlotAboutToUseDialogWindow.Hide()
        {
            base.Hide();
        }
    }
}
