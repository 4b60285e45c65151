/*
 * Searches for an iPhone connected for an export through native calls into libimobiledevice.dll,
 * and moves the export window between pages as results arrive. StartSearchingForConnectedDevice
 * launches a BackgroundWorker whose loop runs every two seconds. Each pass checks the registry for
 * Apple support software, asks the native library for a connected device, parses its plist into
 * TargetDeviceInfo and attempts a lockdown, reporting each outcome as a DeviceOperationResult.
 * searchingForConnectedDeviceReportProgress turns those outcomes into states kept in
 * currentGuiOperationState, shows the matching page, probes the ExportAppId folder and ends the
 * search once that probe returns 0. TryConnectToDevice performs one synchronous lookup without
 * lockdown.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Plists;
using System.Text;
using System.Threading;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Models;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Win32;

namespace IPhoneRecovery.Infrastructure.Services
{
    public class ExportToConnectedDeviceProvider : IExportToConnectedDeviceProvider
    {
        /// <summary>
        /// The companion app whose folder on the target device receives the export.
        /// </summary>
        public const string ExportAppId = "74Y2QYH7DF";

        /// <summary>
        /// Callers treat any positive return as a device being present and use it as the buffer
        /// size for GetConnectedDeviceInfo.
        /// </summary>
        [DllImport("libimobiledevice.dll", EntryPoint = "GetConnectedDevice", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetConnectedDevice();

        /// <summary>
        /// The search loop treats a return of 0 or more as a successful lockdown and any negative
        /// value as a failure.
        /// </summary>
        [DllImport("libimobiledevice.dll", EntryPoint = "LockdownDevice", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int LockdownDevice(string udid);

        /// <summary>
        /// Fills plist with the device's info as ANSI text. The StringBuilder must be created with
        /// a capacity of plistLenght before the call, because that capacity is the buffer the
        /// native side writes into.
        /// </summary>
        [DllImport("libimobiledevice.dll", EntryPoint = "GetConnectedDeviceInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern Boolean GetConnectedDeviceInfo(StringBuilder plist, int plistLenght);

        /// <summary>
        /// The progress handler treats a return of 0 as the app folder being reachable and moves to
        /// FourthStep. Any other value keeps the search going.
        /// </summary>
        [DllImport("libimobiledevice.dll", EntryPoint = "TestIfAppFolderIsAccessible", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint TestIfAppFolderIsAccessible(string udid, string appid);

        /// <summary>
        /// Holds the last page chosen by the progress handler. It is read there so that the
        /// DeviceSuccessfullyFound report, repeated on every pass, only advances the window from
        /// ConnectDeviceStep.
        /// </summary>
        private ExportToDeviceGuiOperationState currentGuiOperationState;
        private ILoggerFacade logger;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IApplicationCore applicationCore;
        private IRegionManager regionManager;
        private IServiceLocator serviceLocator;
        private IRegionsService regionsService;

        /// <summary>
        /// This is resolved again from ServiceLocator.Current on each start.
        /// </summary>
        private IRecoveryFromButtonsPanelControlView recoveryFromButtonsPanelControlView;
        private IEncryptedBackupMainWindow encryptedBackupMainWindow;
        private IBackupConnectorService backupConnectorService;
        private IIOSBackupLoaderService backupLoaderService;
        private IAnalyticsApi analyticsApi;
        /// <summary>
        /// This worker is created anew by each StartSearchingForConnectedDevice. It is null before
        /// the first start, which the busy check and the stop method guard against.
        /// </summary>
        public BackgroundWorker searchingForConnectedDeviceBackgroundWorker;
        public BackgroundWorker trustingProcessForConnectedDeviceBackgroundWorker;
        public BackgroundWorker creatingBackupForConnectedDeviceBackgroundWorker;
        public BackgroundWorker transferingFilesFromConnectedDeviceBackgroundWorker;

        /// <summary>
        /// Set to true once the app folder probe returns 0. While it is true, progress reports are
        /// ignored and a failed worker is not restarted. Each start clears it.
        /// </summary>
        public bool StopReportingProgress { get; set; }

        /// <summary>
        /// The phone the export goes to; regionsService.DeviceInfo keeps the scanned device.
        /// </summary>
        public IDeviceInfo TargetDeviceInfo { get; set; }

        /// <summary>
        /// Registry results are cached only when non-empty, so a missing install is read from the
        /// registry again on every call, including each loop pass.
        /// </summary>
        private string cachedVersionAppleMobileDeviceSupport;
        private string cachedInstallDirAppleMobileDeviceSupport;

        private string cachedVersionAppleApplicationSupport;
        private string cachedInstallDirAppleApplicationSupport;

        /// <summary>
        /// These shared results are passed as UserState to ReportProgress. The handler reads only
        /// DeviceOperationResultType, so the same instances can be reported again on every pass.
        /// ResultCode is 0 for the success types and -1 otherwise.
        /// </summary>
        private DeviceOperationResult deviceFound = new DeviceOperationResult() { DeviceOperationResultType = DeviceOperationResultType.DeviceSuccessfullyFound, ResultCode = 0 };
        private DeviceOperationResult deviceNotFound = new DeviceOperationResult() { DeviceOperationResultType = DeviceOperationResultType.DeviceNotFound, ResultCode = -1 };
        private DeviceOperationResult deviceLockdowndSuccess = new DeviceOperationResult() { DeviceOperationResultType = DeviceOperationResultType.DeviceLockdowndSuccess, ResultCode = 0 };
        private DeviceOperationResult deviceLockdowndFailed = new DeviceOperationResult() { DeviceOperationResultType = DeviceOperationResultType.DeviceLockdowndFailed, ResultCode = -1 };
        private DeviceOperationResult deviceSwNotInstalled = new DeviceOperationResult() { DeviceOperationResultType = DeviceOperationResultType.DeviceSwNotInstalled, ResultCode = -1 };
        public string latestDisplayedScreen { get; set; }

        /// <summary>
        /// Stores the injected services. The progress handler fetches the export window from
        /// ServiceLocator.Current each time a report arrives, rather than using one of these.
        /// </summary>
        public ExportToConnectedDeviceProvider(ILoggerFacade logger, IApplicationConfigurationLoader applicationConfigurationLoader,
                                           IApplicationSettings applicationSettings, IApplicationCore applicationCore, IRegionManager
                                           regionManager, IServiceLocator serviceLocator, IRegionsService regionsService,
                                           IEncryptedBackupMainWindow encryptedBackupMainWindow, IBackupConnectorService backupConnectorService, IIOSBackupLoaderService backupLoaderService, IAnalyticsApi analyticsApi)
        {
            this.logger = logger;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.applicationCore = applicationCore;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.regionsService = regionsService;
            this.encryptedBackupMainWindow = encryptedBackupMainWindow;
            this.backupConnectorService = backupConnectorService;
            this.backupLoaderService = backupLoaderService;
            this.analyticsApi = analyticsApi;
        }

        /// <summary>
        /// Resets the state to ConnectDeviceStep and clears StopReportingProgress, so a search that
        /// ended at FourthStep can be run again from the first page. BackgroundWorker raises
        /// ProgressChanged and RunWorkerCompleted through the synchronization context captured by
        /// RunWorkerAsync, such as a UI thread. This lets those handlers update views.
        /// </summary>
        public void StartSearchingForConnectedDevice()
        {
            currentGuiOperationState = ExportToDeviceGuiOperationState.ConnectDeviceStep;
            StopReportingProgress = false;
            recoveryFromButtonsPanelControlView = ServiceLocator.Current.GetInstance<IRecoveryFromButtonsPanelControlView>();
            searchingForConnectedDeviceBackgroundWorker = new BackgroundWorker();
            searchingForConnectedDeviceBackgroundWorker.WorkerSupportsCancellation = true;
            searchingForConnectedDeviceBackgroundWorker.WorkerReportsProgress = true;

            searchingForConnectedDeviceBackgroundWorker.DoWork += searchingForConnectedDeviceDoWork;
            searchingForConnectedDeviceBackgroundWorker.RunWorkerCompleted += searchingForConnectedDeviceComplete;
            searchingForConnectedDeviceBackgroundWorker.ProgressChanged += searchingForConnectedDeviceReportProgress;

            searchingForConnectedDeviceBackgroundWorker.RunWorkerAsync();
        }

        public Boolean IsSearchingForConnectedDeviceBackgroundWorkerBusy()
        {
            if (searchingForConnectedDeviceBackgroundWorker != null && searchingForConnectedDeviceBackgroundWorker.IsBusy)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// e.Error is set only when the loop throws, and in that case the search restarts with a
        /// fresh worker unless reporting was stopped. A cancelled run ends here without a restart.
        /// </summary>
        public void searchingForConnectedDeviceComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                logger.Log(e.Error.ToString(), Category.Exception, Priority.Medium);
                if (!StopReportingProgress)
                {
                    StartSearchingForConnectedDevice();
                }
            }
        }

        /// <summary>
        /// Maps each outcome to a page. Take a device that still needs trust:
        /// DeviceSuccessfullyFound moves the window from ConnectDeviceStep to DeviceIsConnecting,
        /// and DeviceLockdowndFailed then shows TrustDeviceStep. On the next pass the found report
        /// is ignored because the state is no longer ConnectDeviceStep, so the trust page stays up.
        /// </summary>
        public void searchingForConnectedDeviceReportProgress(object sender, ProgressChangedEventArgs e)
        {
            if (!StopReportingProgress)
            {
                DeviceOperationResult deviceOperationResult = (DeviceOperationResult)e.UserState;

                if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceSwNotInstalled))
                {
                    // This page is shown again on every pass while either registry version is
                    // empty.
                    currentGuiOperationState = ExportToDeviceGuiOperationState.SwNotInstalled;
                    var exportToDeviceView = ServiceLocator.Current.GetInstance<IExportToDeviceMainWindow>();
                    exportToDeviceView.ShowPageAccordingToState(ExportToDeviceGuiOperationState.SwNotInstalled);
                } else if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceSuccessfullyFound) && currentGuiOperationState == ExportToDeviceGuiOperationState.ConnectDeviceStep)
                {
                    // The state check in this branch keeps a device that is found again on every
                    // pass from pulling the window back from a later page.
                    currentGuiOperationState = ExportToDeviceGuiOperationState.DeviceIsConnecting;
                    var exportToDeviceView = ServiceLocator.Current.GetInstance<IExportToDeviceMainWindow>();
                    exportToDeviceView.ShowPageAccordingToState(ExportToDeviceGuiOperationState.DeviceIsConnecting);
                }
                else if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceNotFound))
                {
                    // A missing device resets the window to the connect page from any state, so
                    // the next detection passes through DeviceIsConnecting again.
                    currentGuiOperationState = ExportToDeviceGuiOperationState.ConnectDeviceStep;
                    var exportToDeviceView = ServiceLocator.Current.GetInstance<IExportToDeviceMainWindow>();
                    exportToDeviceView.ShowPageAccordingToState(ExportToDeviceGuiOperationState.ConnectDeviceStep);
                }
                else if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceLockdowndSuccess))
                {
                    var exportToDeviceView = ServiceLocator.Current.GetInstance<IExportToDeviceMainWindow>();
                    // The probe runs in this handler rather than in the worker loop. It uses the
                    // DeviceId that the loop stored in TargetDeviceInfo before reporting the
                    // lockdown.
                    uint appIsAccessible = TestIfAppFolderIsAccessible(TargetDeviceInfo.DeviceId, ExportAppId);
                    if (appIsAccessible == 0)
                    {
                        currentGuiOperationState = ExportToDeviceGuiOperationState.FourthStep;
                        exportToDeviceView.ShowPageAccordingToState(ExportToDeviceGuiOperationState.FourthStep);
                        // Cancelling the worker and then setting StopReportingProgress ends the
                        // polling. Reports the loop has already queued are dropped by the check at
                        // the top of this handler.
                        StopAllBackgroundProcesses();
                        StopReportingProgress = true;
                    } else
                    {
                        // Any nonzero probe result keeps the search running, so the probe is
                        // repeated after each later successful lockdown.
                        currentGuiOperationState = ExportToDeviceGuiOperationState.FirstStep;
                        exportToDeviceView.ShowPageAccordingToState(ExportToDeviceGuiOperationState.FirstStep);
                    }
                    
                } else if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceLockdowndFailed))
                {
                    currentGuiOperationState = ExportToDeviceGuiOperationState.TrustDeviceStep;
                    var exportToDeviceView = ServiceLocator.Current.GetInstance<IExportToDeviceMainWindow>();
                    exportToDeviceView.ShowPageAccordingToState(ExportToDeviceGuiOperationState.TrustDeviceStep);
                }
            }
        }

        /// <summary>
        /// This only requests cancellation. The loop notices the request at the start of its next
        /// pass, so the worker can still finish its current native calls and its two-second sleep.
        /// </summary>
        public void StopSearchingForConnectedDevice()
        {
            if (searchingForConnectedDeviceBackgroundWorker != null && searchingForConnectedDeviceBackgroundWorker.IsBusy)
            {
                searchingForConnectedDeviceBackgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread. Each pass reports through the field worker rather than the
        /// sender, at most two times. It always ends with a two-second sleep, whatever the outcome.
        /// </summary>
        private void searchingForConnectedDeviceDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            // e.Cancel is set only when cancellation is pending, so it also serves as the loop's
            // exit flag.
            while (!e.Cancel)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                }
                else if (string.IsNullOrEmpty(GetVersionAppleApplicationSupport()) || string.IsNullOrEmpty(GetVersionAppleMobileDeviceSupport())) 
                {
                    // The || short-circuits, so the mobile device support key is read only when
                    // application support already has a version.
                    searchingForConnectedDeviceBackgroundWorker.ReportProgress(0, deviceSwNotInstalled);
                }
                else
                {
                    int plistByteCount = GetConnectedDevice();
                    if (plistByteCount > 0)
                    {
                        // The found result is reported before the info is read. The page therefore
                        // moves to DeviceIsConnecting even if GetConnectedDeviceInfo fails, and in
                        // that case no lockdown result follows on this pass.
                        searchingForConnectedDeviceBackgroundWorker.ReportProgress(0, deviceFound);
                        StringBuilder sb = new StringBuilder(plistByteCount);

                        if (GetConnectedDeviceInfo(sb, plistByteCount) == true)
                        {
                            DeviceInfo deviceInfo = new DeviceInfo();
                            IDictionary plist;
                            string deviceName;
                            try
                            {
                                plist = new Plist(sb);
                                if (plist.Contains("DeviceName"))
                                {
                                    deviceName = (string)plist["DeviceName"];
                                    // Strips the characters â and € and turns ™ into an
                                    // apostrophe. For example, a name containing the sequence ’
                                    // ends up with a plain ' in its place.
                                    deviceName = deviceName.Replace('â'.ToString(), "").Replace("€", "").Replace('™'.ToString(), "'");
                                    deviceInfo.DeviceName = deviceName;
                                }
                                if (plist.Contains("DeviceClass"))
                                {
                                    // The plist's DeviceClass value is what the rest of the code
                                    // sees as ProductType.
                                    deviceInfo.ProductType = (string)plist["DeviceClass"];
                                }
                                if (plist.Contains("UniqueDeviceID"))
                                {
                                    deviceInfo.DeviceId = (string)plist["UniqueDeviceID"];
                                }

                                // Assigned only when parsing succeeds. If parsing throws, the
                                // earlier TargetDeviceInfo stays and the lockdown call below uses
                                // its DeviceId.
                                TargetDeviceInfo = deviceInfo;
                            }
                            catch (Exception ex)
                            {
                                logger.Log(ex.ToString(), Category.Exception, Priority.Medium);
                            }

                            // The handler shows a negative result as TrustDeviceStep. A result of
                            // 0 or more leads to the app folder probe.
                            int lockdownSuccess = LockdownDevice(TargetDeviceInfo.DeviceId);
                            if (lockdownSuccess >= 0)
                            {
                                searchingForConnectedDeviceBackgroundWorker.ReportProgress(0, deviceLockdowndSuccess);
                            } else
                            {
                                searchingForConnectedDeviceBackgroundWorker.ReportProgress(0, deviceLockdowndFailed);
                            }
                        }
                    }
                    else
                    {
                        searchingForConnectedDeviceBackgroundWorker.ReportProgress(0, deviceNotFound);
                    }
                }

                Thread.Sleep(2000);
            }
        }



        #region public methods

        /// <summary>
        /// This stops the search worker by requesting cancellation. It leaves StopReportingProgress
        /// unchanged, so callers set that separately, as the progress handler does.
        /// </summary>
        public void StopAllBackgroundProcesses()
        {
            StopSearchingForConnectedDevice();
        }
        /// <summary>
        /// First reads Version and InstallDir from the Apple Mobile Device Support key in the
        /// registry view this process sees. If Version is still empty, it queries the same key and
        /// value names through Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64. A null or
        /// empty return is what the search loop treats as software not installed.
        /// </summary>
        public string GetVersionAppleMobileDeviceSupport()
        {
            if (String.IsNullOrEmpty(cachedVersionAppleMobileDeviceSupport))
            {
                RegistryKey hklm = Registry.LocalMachine;
                hklm = hklm.OpenSubKey("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support");
                if (hklm != null)
                {
                    // GetValue returns null for a missing value, which leaves the cache empty and
                    // triggers the fallback below.
                    cachedVersionAppleMobileDeviceSupport = (string)hklm.GetValue("Version");
                    cachedInstallDirAppleMobileDeviceSupport = (string)hklm.GetValue("InstallDir");
                }

                if (String.IsNullOrEmpty(cachedVersionAppleMobileDeviceSupport))
                {
                    cachedVersionAppleMobileDeviceSupport = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64(Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Apple Inc.\\Apple Mobile Device Support", "Version");
                    cachedInstallDirAppleMobileDeviceSupport = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64(Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Apple Inc.\\Apple Mobile Device Support", "InstallDir");
                }
            }
            return cachedVersionAppleMobileDeviceSupport;
        }

        /// <summary>
        /// Uses the same lookup and caching pattern as GetVersionAppleMobileDeviceSupport, applied
        /// to the Apple Application Support key with its own cache fields.
        /// </summary>
        public string GetVersionAppleApplicationSupport()
        {
            if (String.IsNullOrEmpty(cachedVersionAppleApplicationSupport))
            {
                RegistryKey hklm = Registry.LocalMachine;
                hklm = hklm.OpenSubKey("SOFTWARE\\Apple Inc.\\Apple Application Support");
                if (hklm != null)
                {
                    cachedVersionAppleApplicationSupport = (string)hklm.GetValue("Version");
                    cachedInstallDirAppleApplicationSupport = (string)hklm.GetValue("InstallDir");
                }

                if (String.IsNullOrEmpty(cachedVersionAppleApplicationSupport))
                {
                    cachedVersionAppleApplicationSupport = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64(Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Apple Inc.\\Apple Application Support", "Version");
                    cachedInstallDirAppleApplicationSupport = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64(Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Apple Inc.\\Apple Application Support", "InstallDir");
                }
            }
            return cachedVersionAppleApplicationSupport;
        }

        /// <summary>
        /// Makes one synchronous attempt outside the worker. Unlike the loop, it does no registry
        /// check, no lockdown, no DeviceClass read and no name cleanup, and nothing goes through
        /// the progress handler. It returns new result objects rather than the shared fields.
        /// </summary>
        public DeviceOperationResult TryConnectToDevice()
        {

            int plistByteCount = GetConnectedDevice();
            if (plistByteCount > 0)
            {
                StringBuilder sb = new StringBuilder(plistByteCount);

                if (GetConnectedDeviceInfo(sb, plistByteCount) == true)
                {
                    DeviceInfo deviceInfo = new DeviceInfo();
                    try
                    {
                        IDictionary plist = new Plist(sb);
                        if (plist.Contains("DeviceName"))
                        {
                            deviceInfo.DeviceName = (string)plist["DeviceName"];
                        }
                        if (plist.Contains("UniqueDeviceID"))
                        {
                            deviceInfo.DeviceId = (string)plist["UniqueDeviceID"];
                        }

                        // TargetDeviceInfo is replaced only when parsing succeeds. If parsing
                        // fails it keeps its previous value, yet DeviceSuccessfullyFound is still
                        // returned.
                        TargetDeviceInfo = deviceInfo;
                    }
                    catch (Exception ex)
                    {
                        logger.Log(ex.ToString(), Category.Exception, Priority.Medium);
                    }

                    return new DeviceOperationResult() { DeviceOperationResultType = DeviceOperationResultType.DeviceSuccessfullyFound, ResultCode = 0 };

                }

                // A failed GetConnectedDeviceInfo call is reported the same way as no device at
                // all.
                return new DeviceOperationResult() { DeviceOperationResultType = DeviceOperationResultType.DeviceNotFound, ResultCode = -1 };
            }

            return new DeviceOperationResult() { DeviceOperationResultType = DeviceOperationResultType.DeviceNotFound, ResultCode = -1 };
        }


        #endregion public methods

        
    }
}
