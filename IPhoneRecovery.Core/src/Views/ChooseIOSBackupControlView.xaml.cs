/*
 * Code-behind for the control that lists iOS backups and starts a scan of one. Each time it loads,
 * it applies the skin, publishes a clear-list event and asks the backup connector service to find
 * backups, so the list is rebuilt. The Browse button lets the user pick a file inside a backup
 * folder and reads device info from that folder. The backup is then rejected as invalid or already
 * listed, or added to the device manager and announced with an add-to-list event, and also
 * assigned when its id is among the assigned devices. The recover button hands the current device
 * to the license management service for a backup scan.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.ApplicationSettings.Version;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Models;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System.IO;
using IPhoneRecovery.Util;
using System.Collections.Generic;
using IPhoneRecovery.Infrastructure.Models;
using System.Reflection;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for ChooseIOSBackupControlView.xaml
    /// </summary>
    public partial class ChooseIOSBackupControlView : UserControl, IChooseIOSBackupControlView
    {
        private IApplicationCore applicationCore;

        private IRegionManager regionManager;
        private ILoggerFacade logger;
        private IConfirmationDialogView confirmationDialogView;
        private IConfirmationDialogViewModel confirmationDialogViewModel;
        private IEncryptedBackupMainWindow encryptedBackupMainWindow;
        private IShellPresenter shellPresenter;
        private IEventAggregator eventAggregator;
        private IBackupConnectorService backupConnectorService;
        private IIOSBackupLoaderService backupLoaderService;
        private IRegionsService regionsService;
        private IAnalyticsApi analyticsApi;
        private IServiceLocator serviceLocator;
        private IApplicationSettings applicationSettings;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IDeviceManager deviceManager;
        private IChangeSkinManager changeSkinManager;

        public bool IsActive { get; set; }

        LicenseMode CurrentDisplayLicenseMode { get; set; }

        /// <summary>
        /// The skin manager is stored before InitializeComponent and the other services after it.
        /// The event subscription and the resource lookups come last, once the XAML elements exist.
        /// </summary>
        public ChooseIOSBackupControlView
        (IUnityContainer container,
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            ILoggerFacade logger,
            IConfirmationDialogView confirmationDialogView,
            IConfirmationDialogViewModel confirmationDialogViewModel,
            IEncryptedBackupMainWindow encryptedBackupMainWindow,
            IShellPresenter shellPresenter,
            IBackupConnectorService backupConnectorService,
            IIOSBackupLoaderService backupLoaderService,
            IRegionsService regionsService,
            IAnalyticsApi analyticsApi,
            IServiceLocator serviceLocator,
            IApplicationSettings applicationSettings,
            IApplicationConfigurationLoader applicationConfigurationLoader,
            IDeviceManager deviceManager,
            IChangeSkinManager iChangeSkinManager,
            IApplicationCore applicationCore)
        {
            this.changeSkinManager = iChangeSkinManager;
            this.InitializeComponent();
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.logger = logger;
            this.confirmationDialogView = confirmationDialogView;
            this.confirmationDialogViewModel = confirmationDialogViewModel;
            this.encryptedBackupMainWindow = encryptedBackupMainWindow;
            this.shellPresenter = shellPresenter;
            this.backupConnectorService = backupConnectorService;
            this.backupLoaderService = backupLoaderService;
            this.regionsService = regionsService;
            this.analyticsApi = analyticsApi;
            this.deviceManager = deviceManager;
            this.serviceLocator = serviceLocator;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationCore = applicationCore;

            // RecoverFromIOSBackup is called whenever ExecuteRecoveryFromIOSBackupEvent is
            // published through the aggregator.
            this.eventAggregator.GetEvent<ExecuteRecoveryFromIOSBackupEvent>().Subscribe(RecoverFromIOSBackup);
            // The language dictionary is set on Resources before the two lookups below, so the
            // no-backups texts are read from it. FindResource throws if a key is missing.
            IPhoneRecovery.ApplicationSettings.Common.LanguagesManager.SetLanguageDictionary(Resources);
            ChooseIOSBackupControlViewNoBackupsFoundMainTextPart1.Text = (string)FindResource("ChooseIOSBackupControlViewNoBackupsFoundMainTextPart1");
            ChooseIOSBackupControlViewNoBackupsFoundMainTextPart2.Text = (string)FindResource("ChooseIOSBackupControlViewNoBackupsFoundMainTextPart2");
        }

        /// <summary>
        /// Backed by DataContext. The getter returns null when DataContext is not an
        /// IChooseIOSBackupControlViewModel. BrowseButton_OnClick reads Model.DeviceInfoItems for
        /// its duplicate check.
        /// </summary>
        public IChooseIOSBackupControlViewModel Model
        {
            get { return DataContext as IChooseIOSBackupControlViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Full Recover Click.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FullRecoverFromIOSBackup_Click(object sender, RoutedEventArgs e)
        {
            // The regions service is given this control's dispatcher before the recovery call, so
            // it holds the dispatcher while recovery runs.
            regionsService.CurrentDispatcher = this.Dispatcher;
            // Unlike the Model getter, this is a direct cast, so a DataContext of another type
            // throws InvalidCastException here instead of yielding null.
            IDeviceInfo deviceInfo = ((IChooseIOSBackupControlViewModel)DataContext).CurrentDeviceInfo;
            analyticsApi.PublishRecoverFromBackupButtonEvent("Backup - start scan", deviceInfo);

            var deviceLicenseManagementService = ServiceLocator.Current.GetInstance<IDeviceLicenseManagementService>();
            // This marks the scan as a recovery from a backup rather than from a device, before
            // Recover runs. Recover takes the device info by ref, so it may replace the local
            // reference.
            deviceLicenseManagementService.IsRecoveryFromDevice = false;
            deviceLicenseManagementService.Recover(ref deviceInfo);

        }

        /// <summary>
        /// Recovers from iOS backup.
        /// </summary>
        private void RecoverFromIOSBackup(ExecuteRecoveryFromIOSBackupEvent executeRecoveryFromIOSBackupEvent)
        {
        }

        private void BrowseButton_OnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fdlg = null;
            string title = (string)FindResource("ChooseIOSBackupControlViewBrowseDialogTitle");
            string filterText = (string)FindResource("ChooseIOSBackupControlViewBrowseDialogFilterText");
            // The dialog first tries to start in the backup directory from the application
            // configuration. If loading the configuration or building the dialog throws, the error
            // is logged and the catch retries with the system drive root. If that also throws, the
            // method logs and returns without showing any dialog.
            try
            {
                fdlg = new OpenFileDialog()
                {
                    Filter = filterText,
                    InitialDirectory = applicationConfigurationLoader.getApplicationConfiguration().BackupDirectory,
                    Title = title
                };
            }
            catch (Exception exc)
            {
                logger.Log(exc.ToString(), Category.Exception, Priority.Medium);
                try
                {
                    // This is the root of the drive holding the system directory; for
                    // C:\Windows\System32 it is C:\.
                    string pathRoot = Path.GetPathRoot(Environment.SystemDirectory);
                    fdlg = new OpenFileDialog()
                    {
                        Filter = filterText,
                        InitialDirectory = pathRoot,
                        Title = title
                    };
                }
                catch (Exception)
                {
                    logger.Log("Dialog window doesn't work", Category.Exception, Priority.Medium);
                    return;
                }
            }
            if (fdlg != null)
            {
                bool? result = fdlg.ShowDialog();
                // ShowDialog returns a nullable bool, and only a true result, a confirmed file
                // choice, continues. Cancel gives false and nothing happens.
                if (result.GetValueOrDefault() && result.HasValue)
                {
                    string pathToBackup = fdlg.FileName;
                    // The chosen file only locates the backup: its parent directory is what gets
                    // read, so any file inside a backup folder selects that backup. If the file no
                    // longer exists, the method ends without a message.
                    FileInfo fileInfo = new FileInfo(pathToBackup);
                    if (fileInfo.Exists)
                    {
                        var backupDir = fileInfo.Directory;
                        DeviceInfo device = (DeviceInfo)backupConnectorService.DeviceInfoInitializationFromBackup(backupDir);
                        // A null result or an empty DeviceId means the folder did not yield a
                        // device identity. An error box is shown and nothing is added.
                        if (device == null || string.IsNullOrEmpty(device.DeviceId))
                        {
                            string text = (string)FindResource("ChooseIOSBackupControlViewNotValidBackupMessageBoxText");
                            string caption = (string)FindResource("ChooseIOSBackupControlViewNotValidBackupMessageBoxCaption");
                            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                        // A duplicate needs both DeviceId and BackupLocation to match, compared
                        // ordinally. The same device in a different backup folder is therefore not
                        // a duplicate. Entries with an empty id or location never match. The
                        // listed backups carry their location; the device database does not.
                        var devicesInSQLdb = Model.DeviceInfoItems;
                        bool isAlreadyInBd = false;
                        foreach (var deviceMatch in devicesInSQLdb)
                        {
                            if (!string.IsNullOrEmpty(deviceMatch.DeviceId)
                                && !string.IsNullOrEmpty(deviceMatch.BackupLocation)
                                && deviceMatch.DeviceId.Equals(device.DeviceId)
                                && deviceMatch.BackupLocation.Equals(device.BackupLocation))
                            {
                                isAlreadyInBd = true;
                                break;
                            }
                        }
                        // Devices from GetDevices(true) are matched on DeviceId alone, so the same
                        // device counts as assigned whatever folder its backup is in.
                        var devicesInAssignedSQLdb = deviceManager.GetDevices(true);
                        bool isAssignedDevice = false;
                        foreach (var deviceMatch in devicesInAssignedSQLdb)
                        {
                            if (deviceMatch.DeviceId.Equals(device.DeviceId))
                            {
                                isAssignedDevice = true;
                                break;
                            }
                        }
                        //   An attempt to add a previously dded backup in the list
                        if (isAlreadyInBd)
                        {
                            string text = (string)FindResource("ChooseIOSBackupControlViewAlreadyOnListBackupMessageBoxText");
                            string caption = (string)FindResource("ChooseIOSBackupControlViewAlreadyOnListBackupMessageBoxCaption");
                            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                        //The device is in the list of assigned devices, 
                        //as the .device id, and data is loaded from SQL into the list of devices
                        if (isAssignedDevice)
                        {
                            // For a device whose id is already assigned, the backup is added,
                            // assigned and only then announced through
                            // IOSBackupAddToListUpdateEvent, so subscribers hear of it after the
                            // device manager has it.
                            deviceManager.AddDevice(device);
                            deviceManager.AssignDevice(device);
                            eventAggregator.GetEvent<IOSBackupAddToListUpdateEvent>().Publish(new IOSBackupAddToListUpdateEvent() { DeviceInfo = device });

                            string text = (string)FindResource("ChooseIOSBackupControlViewWasAddedBackupMessageBoxText");
                            string caption = (string)FindResource("ChooseIOSBackupControlViewWasAddedBackupMessageBoxCaption");
                            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Information);

                            return;
                        }
                        //The device id wasn't not found in the list, 
                        //it is required that the option scan backup and add to the list of devices
                        deviceManager.AddDevice(device);
                        eventAggregator.GetEvent<IOSBackupAddToListUpdateEvent>().Publish(new IOSBackupAddToListUpdateEvent() { DeviceInfo = device });
                  

                        string text2 = (string)FindResource("ChooseIOSBackupControlViewWasAddedBackupMessageBoxText");
                        string caption2 = (string)FindResource("ChooseIOSBackupControlViewWasAddedBackupMessageBoxCaption");
                        MessageBox.Show(text2, caption2, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }


        /// <summary>
        /// This assigns the view model's current device, then reads RegisteredDeviceCount back from
        /// the device manager so the stored setting includes this assignment. Only after that is
        /// the licence header text refreshed. An exception is logged at high priority and not
        /// rethrown, which leaves the steps after the failing one undone.
        /// </summary>
        private void AssignDeviceAction()
        {
            try
            {
                deviceManager.AssignDevice(((IChooseIOSBackupControlViewModel)DataContext).CurrentDeviceInfo);
                applicationSettings.RegisteredDeviceCount = deviceManager.RegisteredDeviceCount();
                shellPresenter.RefreshLicenceInformationHeaderTitleText();
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Opens the url through HyperlinkUtils on the UI thread. Dispatcher.Invoke waits for it to
        /// finish and rethrows any exception here, where it is logged instead of passed on.
        /// </summary>
        private void BuyProduct(string url)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    HyperlinkUtils.ExecuteHyperlink(url);
                });
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }

        }

        /// <summary>
        /// User control was loaded.
        /// </summary>
        private void ChooseIOBackupUserControl_Loaded(object sender, EventArgs e)
        {
            // Loaded can fire again when the control is re-added to the visual tree, so skin
            // registration, list clearing and backup discovery repeat each time.
            changeSkinManager.AddSkinResource(this.ChooseIOBackupUserControl);

            // Clearing comes first so the list starts empty before IOSBackupsInitialization
            // searches for backups again.
            this.eventAggregator.GetEvent<IOSBackupClearListUpdateEvent>().Publish(new IOSBackupClearListUpdateEvent());
            //Find backups
            backupConnectorService.IOSBackupsInitialization();
        }
    }
}
