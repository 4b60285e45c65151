/*
 * Decides whether a recovery may start, based on the licence mode and how many devices are already
 * registered, then starts it either from the connected device or from a chosen backup. Recover
 * records the device in CurrentDeviceInfo and the device manager.
 * AllowFullDataRecoveryAndDisplayLicenseMessages then proceeds, shows a slot or upgrade dialog, or
 * stops. IsRecoveryFromDevice, set by callers beforehand, chooses which recovery path runs.
 * AssignDeviceAction later reads CurrentDeviceInfo, so it depends on Recover having run first.
 */
using System.Diagnostics;
using IPhoneRecovery.Util.Alerts;

namespace IPhoneRecovery.Infrastructure.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;

    using IPhoneRecovery.ApplicationSettings.Common;
    using IPhoneRecovery.ApplicationSettings.Licence;
    using IPhoneRecovery.Infrastructure.Events;
    using IPhoneRecovery.Infrastructure.ViewModels;
    using IPhoneRecovery.Infrastructure.Views;
    using IPhoneRecovery.Models;

    using Microsoft.Practices.ObjectBuilder2;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Logging;
    using Microsoft.Practices.Composite.Presentation.Events;
    using Microsoft.Practices.Composite.Regions;
    using Microsoft.Practices.ServiceLocation;
    using Microsoft.Practices.Unity;

    public class DeviceLicenseManagementService : IDeviceLicenseManagementService
    {
        private readonly IApplicationSettings applicationSettings;

        private readonly IRegionManager regionManager;

        private readonly ILoggerFacade logger;

        private readonly IServiceLocator serviceLocator;
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Filled once in the constructor. Unity's ResolveAll returns only named registrations, and
        /// modules registered afterwards are not picked up.
        /// </summary>
        private List<IRecoveryModule> recoveryModules;

        private readonly IBackupConnectorService backupConnectorService;
        private readonly IShellPresenter shellViewModel;

        private readonly IDeviceManager deviceManager;

        private readonly IConfirmationDialogView confirmationDialogView;

        private readonly IConfirmationDialogViewModel confirmationDialogViewModel;

        private readonly IIOSBackupLoaderService backupLoaderService;
        private readonly IEncryptedBackupMainWindow encryptedBackupMainWindow;

        private readonly IRegionsService iRegionsService;
        private readonly IAnalyticsApi analyticsApi;

        private readonly IConnectedDeviceProvider connectedDeviceProvider;

        private readonly IRegionsService regionsService;

        public DeviceLicenseManagementService(
            IApplicationSettings applicationSettings,
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            ILoggerFacade logger,
            IUnityContainer container,
            IServiceLocator serviceLocator,
            IBackupConnectorService backupConnectorService,
            IShellPresenter shellViewModel
            ,
            IDeviceManager deviceManager,
            IConfirmationDialogView confirmationDialogView,
            IConfirmationDialogViewModel confirmationDialogViewModel,
            IIOSBackupLoaderService backupLoaderService,
            IEncryptedBackupMainWindow encryptedBackupMainWindow,
            IRegionsService iRegionsService,
            IAnalyticsApi analyticsApi,
            IRegionsService regionsService,
            IConnectedDeviceProvider connectedDeviceProvider)
        {
            this.applicationSettings = applicationSettings;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.logger = logger;
            this.serviceLocator = serviceLocator;
            this.recoveryModules = container.ResolveAll<IRecoveryModule>().ToList();
            this.backupConnectorService = backupConnectorService;
            this.shellViewModel = shellViewModel;
            this.deviceManager = deviceManager;
            this.confirmationDialogView = confirmationDialogView;
            this.confirmationDialogViewModel = confirmationDialogViewModel;
            this.backupLoaderService = backupLoaderService;
            this.encryptedBackupMainWindow = encryptedBackupMainWindow;
            this.iRegionsService = iRegionsService;
            this.analyticsApi = analyticsApi;
            this.regionsService = regionsService;
            this.connectedDeviceProvider = connectedDeviceProvider;

            // With PublisherThread, the handler runs synchronously on whichever thread publishes
            // the event.
            eventAggregator.GetEvent<ExecuteRecoveryFromIOSDeviceEvent>().Subscribe(this.RecoverFromIOSDeviceAfterPasswordEntered, ThreadOption.PublisherThread);
        }

        private void RecoverFromIOSDeviceAfterPasswordEntered(
            ExecuteRecoveryFromIOSDeviceEvent executeRecoveryFromIOSDeviceEvent)
        {
            if (executeRecoveryFromIOSDeviceEvent.RecoveryGroup.Equals(RecoveryGroup.Full))
            {
            }
        }

        /// <summary>
        /// Any exception from adding the device, from the licence checks or from the recovery they
        /// start is logged at high priority and shown in a message box; none reaches the caller.
        /// </summary>
        public void Recover(ref IDeviceInfo currentDeviceInfo)
        {
            try
            {
                this.CurrentDeviceInfo = currentDeviceInfo;
                this.deviceManager.AddDevice(currentDeviceInfo);
                this.AllowFullDataRecoveryAndDisplayLicenseMessages(currentDeviceInfo);
            }
            catch (Exception exception)
            {
                logger.Log(exception.ToString(), Category.Exception, Priority.High);
                MessageBox.Show("The recovery process from device has failed.", "Recovering failture", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Uses the device stored by Recover. The device is assigned before the registered count is
        /// copied into the settings, and the licence header is refreshed last. Failures are only
        /// logged, with no message shown to the user.
        /// </summary>
        public void AssignDeviceAction()
        {
            try
            {
                this.deviceManager.AssignDevice(this.CurrentDeviceInfo);
                this.applicationSettings.RegisteredDeviceCount = this.deviceManager.RegisteredDeviceCount();
                regionsService.DeviceInfo = this.CurrentDeviceInfo;
                this.shellViewModel.RefreshLicenceInformationHeaderTitleText();
            }
            catch (Exception exception)
            {
                logger.Log(exception.ToString(), Category.Exception, Priority.High);
            }
        }

        public DeviceDisplayMode CurrentDeviceDisplayMode
        {
            get;
            set;
        }

        public IDeviceInfo CurrentDeviceInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Decides between RecoverFromDevice and RecoverFromBackup wherever the licence checks let
        /// recovery go ahead; false means backup.
        /// </summary>
        public bool IsRecoveryFromDevice { get; set; }

        /// <summary>
        /// Starts creating the connected device's backup, then shows the analysing view in the main
        /// content region. The view is stored under its interface's full type name, so a later call
        /// finds and reactivates that same view instead of adding a second one.
        /// </summary>
        public void RecoverFromDevice()
        {
            connectedDeviceProvider.StartCreatingBackupForConnectedDevice();
           
            IRegion currentContentRegion = this.regionManager.Regions["MainCenterContentRegion"];

            object wellcomeControlView = currentContentRegion.GetView(typeof(IAnalysingDeviceControlView).ToString());
            
            if (wellcomeControlView != null)
            {
                if (!currentContentRegion.ActiveViews.Contains(wellcomeControlView))
                {
                  currentContentRegion.Activate(wellcomeControlView);
                }
            }
            else
            {
                wellcomeControlView = ServiceLocator.Current.GetInstance<IAnalysingDeviceControlView>();
                currentContentRegion.Add(wellcomeControlView, typeof(IAnalysingDeviceControlView).ToString());
                currentContentRegion.Activate(wellcomeControlView);
            }
        }

        /// <summary>
        /// Takes the device chosen in the backup list. An encrypted backup opens the password
        /// dialog for a full recovery and returns without loading views or starting recovery. An
        /// unencrypted one loads the main view and starts recovery straight away.
        /// </summary>
        public void RecoverFromBackup()
        {
            this.regionsService.DeviceInfo = ServiceLocator.Current.GetInstance<IChooseIOSBackupControlViewModel>().CurrentDeviceInfo;

            if (regionsService.DeviceInfo.IOSBackup.IsEncrypted)
            {
                // The dialog is set up and shown modally through the dispatcher held by the
                // regions service.
                regionsService.CurrentDispatcher.Invoke(() =>
                {
                encryptedBackupMainWindow.IsInitiatedFromConnectedIOSDevicesView = false;
                encryptedBackupMainWindow.CurrentRecoveryGroup = RecoveryGroup.Full;
                encryptedBackupMainWindow.DeviceInfo = this.regionsService.DeviceInfo;
                encryptedBackupMainWindow.ShowPageAccordingToState(GuiOperationState.DisplayEnterPasswordView);
                encryptedBackupMainWindow.ShowDialog();
                }
                    );
                return;
            }
           
           
            regionsService.LoadMainModuleButtonsAndView();
            regionsService.DeviceInfo = ServiceLocator.Current.GetInstance<IChooseIOSBackupControlViewModel>().CurrentDeviceInfo;
            regionsService.InitiateRecoveryFromBackup(true);
        }

        /// <summary>
        /// Decision order: Personal licences always proceed. Otherwise, an already assigned device
        /// or Debug mode proceeds. Otherwise, when every slot is used, only TrialMode acts:
        /// Standard products stop, and other products proceed if the upgrade dialog returns true.
        /// When slots are still free, a warning dialog is shown and this method starts no recovery.
        /// </summary>
        public void AllowFullDataRecoveryAndDisplayLicenseMessages(IDeviceInfo deviceInfo)
        {
			LicenseMode licenceMode = this.applicationSettings.LicenseMode;
			// The starting display mode is restored content for RecoveryForIOS builds and an
			// upgrade prompt otherwise; only the assigned-or-Debug branch below overrides it.
			if (this.applicationSettings.AppBuildType == AppBuildType.RecoveryForIOS)
            {
                CurrentDeviceDisplayMode = DeviceDisplayMode.DisplayingRestoredContent;
            }
            else
            {
                this.CurrentDeviceDisplayMode = DeviceDisplayMode.PromotingToUpdateLicense;
            }
            if (licenceMode.Equals(LicenseMode.Personal) == false)
            {
                // A non-empty string from IsUniqueDeviceIdAssigned counts as already assigned, so
                // no slot check is made for that device.
                if (!string.IsNullOrEmpty(this.deviceManager.IsUniqueDeviceIdAssigned(deviceInfo)) || licenceMode.Equals(LicenseMode.Debug))
                {
                    this.CurrentDeviceDisplayMode = DeviceDisplayMode.DisplayingRestoredContent;
                    if (this.IsRecoveryFromDevice)
                    {
                        this.RecoverFromDevice();
                    }
                    else
                    {
                        this.RecoverFromBackup();
                    }
                }
                else
                {
                    // The licence mode's integer value acts as its slot count: a mode worth 3 with
                    // 3 devices registered means every slot is taken. A null count never matches
                    // here and falls to the else branch, where the null check then skips every
                    // dialog.
                    if (((int)this.applicationSettings.LicenseMode).Equals(this.applicationSettings.RegisteredDeviceCount) &&
                        this.applicationSettings.RegisteredDeviceCount != null)
                    {
                        if (licenceMode.Equals(LicenseMode.TrialMode))
                        {
                            if (this.applicationSettings.AppProductType.Equals(AppProductType.Standard))
                            {
                                return;
                            }
                            if (this.regionsService.OpenUpgradeDialogWindow())
                            {
                                if (this.IsRecoveryFromDevice)
                                {
                                    this.RecoverFromDevice();
                                }
                                else
                                {
                                    this.RecoverFromBackup();
                                }
                            }
                        }
                    }
                    else
                    {
                        // For any licence with free slots left, a warning is shown. Using the last
                        // slot shows its own dialog and returns, so exactly one warning appears.
                        if (this.applicationSettings.RegisteredDeviceCount != null &&
                            ((int)this.applicationSettings.LicenseMode > this.applicationSettings.RegisteredDeviceCount))
                        {
                            // With a mode worth 3, a count of 2 shows the last-slot dialog, and a
                            // count of 1 or 0 shows the one-slot dialog.
                            if ((this.applicationSettings.RegisteredDeviceCount + 1) == (int)this.applicationSettings.LicenseMode)
                            {
                                ILastAvailableDeviceSlotAboutToUseDialogWindow lastAvailableDeviceSlotAboutToUse = ServiceLocator.Current.GetInstance<ILastAvailableDeviceSlotAboutToUseDialogWindow>();
                                lastAvailableDeviceSlotAboutToUse.ShowDialog();
                                return;
                            }
                            if (this.applicationSettings.RegisteredDeviceCount < (int)this.applicationSettings.LicenseMode)
                            {
                                IOneDeviceSlotAboutToUseDialogWindow oneDeviceSlotAboutToUse =
                                    ServiceLocator.Current.GetInstance<IOneDeviceSlotAboutToUseDialogWindow>();
                                oneDeviceSlotAboutToUse.ShowDialog();
                            }
                        }
                    }
                }
            }
            else
            {
                if (this.IsRecoveryFromDevice)
                {
                    this.RecoverFromDevice();
                }
                else
                {
                    this.RecoverFromBackup();
                }
            }
        }

    }
}
