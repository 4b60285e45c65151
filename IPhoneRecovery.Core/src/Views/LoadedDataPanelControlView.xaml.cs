/*
 * Code-behind for the panel shown after data is loaded. It handles the Send and Export buttons, an
 * image toggle for showing deleted items only, and two menu entries that open recovery dialogs.
 * Both export paths go through IsExportAllowed, which looks at the device display mode and the
 * licence mode. It then either lets the export go on or shows a trial or device-slot dialog
 * instead. The toggle flips IsToggleOn on the active list view model and reruns the search, while
 * RegreshToogle lets other code bring the image back in line with that flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.DeviceManagement;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for LoadedDataPanelControlView.xaml
    /// </summary>
    public partial class LoadedDataPanelControlView : UserControl, ILoadedDataPanelControlView
    {
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IRegionManager regionManager;
        private readonly IServiceLocator serviceLocator;
        private readonly IApplicationCore applicationCore;
        private readonly IApplicationSettings applicationSettings;
        private readonly IAnalyticsApi analyticsApi;
        private readonly IRegionsService regionsService;
        private readonly IDeviceLicenseManagementService deviceLicenseManagement;
        /// <summary>
        /// Relative pack paths into the Infrastructure assembly's resources, decoded once into the
        /// two bitmaps below and swapped on the toggle.
        /// </summary>
        private readonly string imageOnUri;
        private readonly string imageOffUri;
        private readonly BitmapImage bitmapImageButtonOn;
        private readonly BitmapImage bitmapImageButtonOff;
        /// <summary>
        /// The three dialog windows are built once in the constructor and hidden, and each click
        /// reopens the same instance.
        /// </summary>
        private readonly SoftwareInTrialDialogWindow softwareInTrialDialogWindow;
        private readonly IBackRecoverFromBackupDialogWindow backRecoverFromBackupDialogWindow;
        private readonly IBackRecoverFromDeviceDialogWindow backRecoverFromDeviceDialogWindow;
        private readonly IExportDialogWindowViewModel exportDialogWindowViewModel;
        private readonly IExportToDeviceMainWindow exportToDeviceMainWindow;
        private readonly IDeviceManager deviceManager;

        public LoadedDataPanelControlView(IChangeSkinManager changeSkinManager,
            IRegionManager regionManager,
            IServiceLocator serviceLocator, IApplicationCore applicationCore,
            IApplicationSettings applicationSettings,
            IExportDialogWindowViewModel exportDialogWindowViewModel,
            IRegionsService regionsService, IExportingDialogWindowViewModel exportingDialogWindowViewModel,
            IDeviceLicenseManagementService deviceLicenseManagement,
            IAnalyticsApi analyticsApi, IExportToDeviceMainWindow exportToDeviceMainWindow,
            IDeviceManager deviceManager)
        {
            this.changeSkinManager = changeSkinManager;
            // Must run before DisplayDeletedItemsOnlyToogle is touched below, since XAML-named
            // elements are null until InitializeComponent has run.
            InitializeComponent();
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.applicationSettings = applicationSettings;
            this.regionsService = regionsService;
            this.analyticsApi = analyticsApi;
            this.exportDialogWindowViewModel = exportDialogWindowViewModel;
            this.deviceLicenseManagement = deviceLicenseManagement;
            this.exportToDeviceMainWindow = exportToDeviceMainWindow;
            this.deviceManager = deviceManager;
            imageOnUri = "/IPhoneRecovery.Infrastructure;component/Resources/toggle-on_03.png";
            imageOffUri = "/IPhoneRecovery.Infrastructure;component/Resources/toggle-off_03.png";
            bitmapImageButtonOn = new BitmapImage(new Uri(imageOnUri, UriKind.Relative));
            bitmapImageButtonOff = new BitmapImage(new Uri(imageOffUri, UriKind.Relative));
            // Starts on the off image without reading the view model's flag; RegreshToogle brings
            // it in line if the flag starts on.
            DisplayDeletedItemsOnlyToogle.Source = bitmapImageButtonOff;
            softwareInTrialDialogWindow = new SoftwareInTrialDialogWindow();
            softwareInTrialDialogWindow.Hide();
            backRecoverFromBackupDialogWindow = new BackRecoverFromBackupDialogWindow();
            backRecoverFromBackupDialogWindow.Hide();
            backRecoverFromDeviceDialogWindow = new BackRecoverFromDeviceDialogWindow();
            backRecoverFromDeviceDialogWindow.Hide();
            this.applicationCore = applicationCore;
        }

        public ILoadedDataPanelControlViewModel Model
        {
            get { return DataContext as ILoadedDataPanelControlViewModel; }
            set { DataContext = value; }
        }

        // adding skin dictionary
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(ButtonsPanelUserControl);
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            // Published before the licence check, so clicks that end up refused are counted too.
            analyticsApi.PublishButtonEvent("Send");
            if (IsExportAllowed())
            {
                // The cast requires the registered IThirdExportToDeviceView to be a
                // ThirdExportToDeviceView; any other implementation throws InvalidCastException.
                var thirdExportToDeviceView = (ThirdExportToDeviceView)serviceLocator.GetInstance<IThirdExportToDeviceView>();
                thirdExportToDeviceView.AnyDataSelected();

                // The page is chosen before the modal window opens, so it starts on the phone-data
                // export options.
                exportToDeviceMainWindow.ShowPageAccordingToState(ExportToDeviceGuiOperationState.ExportingOptionsPhoneData);
                exportToDeviceMainWindow.ShowDialog();
            }
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {

            analyticsApi.PublishButtonEvent("Export");
            // IsExportAllowed is evaluated first, so its licence dialogs can appear even when the
            // export window is already visible. The visibility check then keeps ShowDialog from
            // being called on a window that is already shown, which WPF rejects.
            if (IsExportAllowed() && !((ExportDialogWindow)exportDialogWindowViewModel.View).IsVisible)
            {
                ((ExportDialogWindow)exportDialogWindowViewModel.View).AnyDataSelected();
                exportDialogWindowViewModel.View.ShowDialog();
            }
        }

        /// <summary>
        /// Returns false only after showing a dialog that explains the refusal. Physical and
        /// Registered display modes share the SessionTrial and Production-without-device-ID rules,
        /// and every other combination returns true.
        /// </summary>
        private bool IsExportAllowed()
        {
            if (Equals(deviceLicenseManagement.CurrentDeviceDisplayMode, DeviceDisplayMode.Physical))
            {
                // A session trial never exports: the trial dialog opens in its non-enterprise
                // form.
                if (Equals(applicationSettings.LicenseMode, LicenseMode.SessionTrial))
                {
                    softwareInTrialDialogWindow.IsEnterpriseDialogWindows = false;
                    softwareInTrialDialogWindow.ShowDialog();
                    return false;
                }
                // Production is refused when no unique device ID is assigned to the current device
                // (null or empty result). The enum's integer value is compared with
                // RegisteredDeviceCount: equal values such as 3 and 3 open the device-licence
                // window on the cannot-add-device page, while 2 against 3, or a null count, opens
                // the trial dialog in enterprise form.
                if (Equals(applicationSettings.LicenseMode, LicenseMode.Production) && (String.IsNullOrEmpty(deviceManager.IsUniqueDeviceIdAssigned(regionsService.DeviceInfo))))
                {
                    var licenceId = (int)applicationSettings.LicenseMode;
                    var registeredDeviceCount = applicationSettings.RegisteredDeviceCount;
                    if (licenceId == registeredDeviceCount)
                    {
                        var deviceLicenceManagementMainWindow =
                            ServiceLocator.Current.GetInstance<IDeviceLicenceManagementMainWindow>();
                        deviceLicenceManagementMainWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.ProductionDeviceSlotLimitationCannotAddDevice);
                        ((Window)deviceLicenceManagementMainWindow).Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
                        deviceLicenceManagementMainWindow.ShowDialog();
                    }
                    else
                    {
                        softwareInTrialDialogWindow.IsEnterpriseDialogWindows = true;
                        softwareInTrialDialogWindow.ShowDialog();
                    }
                    return false;
                }
                // Returns true the same as falling through to the final return.
                if (Equals(applicationSettings.LicenseMode, LicenseMode.Enterprise))
                {
                    return true;
                }
            }
            else if (Equals(deviceLicenseManagement.CurrentDeviceDisplayMode, DeviceDisplayMode.Registered))
            {
                if (Equals(applicationSettings.LicenseMode, LicenseMode.SessionTrial))
                {
                    softwareInTrialDialogWindow.IsEnterpriseDialogWindows = false;
                    softwareInTrialDialogWindow.ShowDialog();
                    return false;
                }
                if (Equals(applicationSettings.LicenseMode, LicenseMode.Production) && (string.IsNullOrEmpty(deviceManager.IsUniqueDeviceIdAssigned(regionsService.DeviceInfo))))
                {
                    var licenceId = (int)applicationSettings.LicenseMode;
                    var registeredDeviceCount = applicationSettings.RegisteredDeviceCount;
                    if (licenceId == registeredDeviceCount)
                    {
                        var deviceLicenceManagementMainWindow =
                            ServiceLocator.Current.GetInstance<IDeviceLicenceManagementMainWindow>();
                        deviceLicenceManagementMainWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.ProductionDeviceSlotLimitationCannotAddDevice);
                        ((Window)deviceLicenceManagementMainWindow).Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
                        deviceLicenceManagementMainWindow.ShowDialog();
                    }
                    else
                    {
                        softwareInTrialDialogWindow.IsEnterpriseDialogWindows = true;
                        softwareInTrialDialogWindow.ShowDialog();
                    }
                    return false;
                }
            }
            // Any case not matched above allows the export, including other display modes and
            // other licence modes.
            return true;
        }

        /// <summary>
        /// Reads IsToggleOn from whichever list view model is active now and shows the matching
        /// image, changing no state and running no search.
        /// </summary>
        public void RegreshToogle()
        {
            if (applicationCore.ActivatedListViewModel.IsToggleOn)
            {
                DisplayDeletedItemsOnlyToogle.Source = bitmapImageButtonOn;
            }
            else DisplayDeletedItemsOnlyToogle.Source = bitmapImageButtonOff;
        }

        /// <summary>
        /// The flag and the image change together, and Search runs after the flag is set so the
        /// refiltering reads the new value.
        /// </summary>
        private void DisplayDeletedItemsOnlyToogle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var searchTextBoxControlView = ServiceLocator.Current.GetInstance<ISearchTextBoxControlView>();
            var viewModel = applicationCore.ActivatedListViewModel;
            if (viewModel.IsToggleOn)
            {
                DisplayDeletedItemsOnlyToogle.Source = bitmapImageButtonOff;
                viewModel.IsToggleOn = false;
                searchTextBoxControlView.Search();
            }
            else
            {
                DisplayDeletedItemsOnlyToogle.Source = bitmapImageButtonOn;
                viewModel.IsToggleOn = true;
                searchTextBoxControlView.Search();
            }
        }

        private void DeviceMenuRecoverFromBackup_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reopens the dialog instance built in the constructor.
            backRecoverFromBackupDialogWindow.ShowDialog();
        }
        private void DeviceMenuRecoverFromDevice_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            backRecoverFromDeviceDialogWindow.ShowDialog();
        }
    }
}
