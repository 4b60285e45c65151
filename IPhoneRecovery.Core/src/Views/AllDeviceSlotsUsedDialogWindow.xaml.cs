/*
 * Tells the user that all device slots of the license are taken and offers to buy more. Choosing
 * yes queues opening of the purchase address read from the application configuration. It then
 * hides this dialog and shows the device license management window modally over the shell, in its
 * default activation state. Choosing no only hides the dialog, and the interface's Hide also hides
 * rather than closes, so the instance can be shown again.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DeviceManagement;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class AllDeviceSlotsUsedDialogWindow : DialogCustomWindow, IAllDeviceSlotsUsedDialogWindow
    {
        private IRegionManager regionManager;
        private IRecoveryFromButtonsPanelControlView recoveryFromButtonsPanelView;
        private IBlankScreenControlView blankScreenControlView;
        private IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow;
        private IDeviceLicenseManagementService recoverFromConnectedDeviceService;

        /// <summary>
        /// The two arguments come in through the constructor, while the region manager and the
        /// views are resolved from the global service locator; the language dictionary is loaded so
        /// FindResource finds the localized texts.
        /// </summary>
        public AllDeviceSlotsUsedDialogWindow(IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow, IDeviceLicenseManagementService recoverFromConnectedDeviceService)
        {
            // Required to initialize variables
            InitializeComponent();

            this.deviceLicenceManagementMainWindow = deviceLicenceManagementMainWindow;
            this.recoverFromConnectedDeviceService = recoverFromConnectedDeviceService;
            regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            this.recoveryFromButtonsPanelView = ServiceLocator.Current.GetInstance<IRecoveryFromButtonsPanelControlViewModel>().View;
            this.blankScreenControlView = ServiceLocator.Current.GetInstance<IBlankScreenControlView>();
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        /// <summary>
        /// Hides the base ShowDialog and rebuilds the three-part message on each call; clearing
        /// first keeps repeated showings from stacking copies.
        /// </summary>
        public void ShowDialog()
        {
            this.Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();

            var inlines = MainTextBlock.Inlines;

            inlines.Clear();

            inlines.Add(new Run(FindResource("AllDeviceSlotsUsedDialogWindowMainTextPart1") as string));
            inlines.Add(new LineBreak());
            inlines.Add(new Run(FindResource("AllDeviceSlotsUsedDialogWindowMainTextPart2") as string));
            inlines.Add(new LineBreak());
            inlines.Add(new Run(FindResource("AllDeviceSlotsUsedDialogWindowMainTextPart3") as string));

            base.ShowDialog();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Any exception raised while resolving the services or queuing the launch is
            // discarded, and the license window still opens; the queued lambda runs later, outside
            // this try.
            try
            {
                var iApplicationConfigurationLoader = ServiceLocator.Current.GetInstance<IApplicationConfigurationLoader>();
                var iApplicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    HyperlinkUtils.ExecuteHyperlink(iApplicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl);
                }));

            }
            catch (Exception excpt) { }

             // The management window is switched to its default activation page before it is
             // shown, so it opens ready for activating a device.
             deviceLicenceManagementMainWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.ActivatingDeviceDefault);

            // This dialog is hidden before the management window is shown, because that ShowDialog
            // call blocks until the management window closes.
            this.Hide();

            ((Window)deviceLicenceManagementMainWindow).Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            deviceLicenceManagementMainWindow.ShowDialog();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Registers the dialog's user control with the skin manager once it has loaded, so the
        /// current skin's resources apply to it.
        /// </summary>
        private void ScanningDialogWindowUserControlView_OnLoaded(object sender, EventArgs e)
        {
            IChangeSkinManager changeSkinManager = ServiceLocator.Current.GetInstance<IChangeSkinManager>();
            changeSkinManager.AddSkinResource(ScanningDialogWindowUserControlView);
        }

        /// <summary>
        /// Interface callers get Hide, not Close; a closed WPF window cannot be shown again, while
        /// a hidden one can.
        /// </summary>
        void IAllDeviceSlotsUsedDialogWindow.Hide()
        {
            base.Hide();
        }
    }
}
