/*
 * Finds an attached iOS device through libimobiledevice.dll and backs it up. A search worker polls
 * every two seconds. It stores the device's plist details in regionsService.DeviceInfo and reports
 * each outcome as a DeviceOperationResult. The progress handler turns each outcome into a view
 * swap in "MainCenterContentRegion", skipping the screen that latestDisplayedScreen already names.
 * A backup worker reads the stored DeviceId and calls the native BackupDevice; for failures other
 * than -105 it falls back to AppleMobileBackup.exe, while a DispatcherTimer counts down. The
 * fallback finds that executable through the install directory cached by
 * GetVersionAppleMobileDeviceSupport, so that lookup must have run first.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Models;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Regions;
using System.Text;
using System.Windows.Threading;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Win32;
using IPhoneRecovery.Infrastructure.ViewModels;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Data;
using System.Data.SQLite;
using System.Collections;
using IPhoneRecovery.Util;
using System.Runtime.Serialization.Plists;

namespace IPhoneRecovery.Infrastructure.Services
{
    /// <summary>
    /// Nothing runs until StartSearchingForConnectedDevice or StartCreatingBackupForConnectedDevice
    /// is called. Each worker raises its progress and completion events through the synchronization
    /// context it captured when it started, so starting a worker from the UI thread keeps all
    /// region and view code on that thread.
    /// </summary>
    public class ConnectedDeviceProvider : IConnectedDeviceProvider
    {
        /// <summary>
        /// Seconds left on the backup countdown. StartCreatingBackupForConnectedDevice sets it to
        /// DefaultTime, and Timer_Tick lowers it by one each second.
        /// </summary>
        public Int32 CurrentTime = 0;
        /// <summary>
        /// Countdown start value in seconds, and the value the countdown wraps back to after
        /// reaching zero. With 300 the first tick shows 4 minutes 59 seconds.
        /// </summary>
        public Int32 DefaultTime = 300;
        /// <summary>
        /// Created anew on each backup start. creatingBackupForConnectedDeviceComplete calls Stop
        /// on it without a null check, so the backup worker has to be started through
        /// StartCreatingBackupForConnectedDevice for this to be set.
        /// </summary>
        public DispatcherTimer timer = null;

        /// <summary>
        /// Root folder of the last backup, copied from CustomBackupFolder by the backup worker. The
        /// completion handler reads it to name the drive in the not-enough-space message.
        /// ExecuteBackupThroughAppleMobileBackupService reads the configuration into a local of the
        /// same name and does not write this field.
        /// </summary>
        private string latestBackupPath;

        private ILoggerFacade logger;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IApplicationCore applicationCore;
        private IRegionManager regionManager;
        private IServiceLocator serviceLocator;
        private IRegionsService regionsService;
        /// <summary>
        /// Resolved in StartSearchingForConnectedDevice rather than in the constructor.
        /// searchingForConnectedDeviceReportProgress reads it on every report, so it is null until
        /// the first search starts.
        /// </summary>
        private IRecoveryFromButtonsPanelControlView recoveryFromButtonsPanelControlView;
        private IEncryptedBackupMainWindow encryptedBackupMainWindow;
        private IBackupConnectorService backupConnectorService;
        private IIOSBackupLoaderService backupLoaderService;
        private IAnalyticsApi analyticsApi;
        /// <summary>
        /// Each Start method replaces its worker field with a new instance, so the IsBusy checks
        /// and CancelAsync calls act only on the most recent worker. In this class only the
        /// searching and creating workers are ever assigned.
        /// </summary>
        public BackgroundWorker searchingForConnectedDeviceBackgroundWorker;
        public BackgroundWorker trustingProcessForConnectedDeviceBackgroundWorker;
        public BackgroundWorker creatingBackupForConnectedDeviceBackgroundWorker;
        public BackgroundWorker transferingFilesFromConnectedDeviceBackgroundWorker;
        /// <summary>
        /// Filled by GetVersionAppleMobileDeviceSupport and GetVersionAppleApplicationSupport. Each
        /// install-directory field is written only as a side effect of its version lookup. A
        /// version is looked up again on every call while it is still null or empty.
        /// </summary>
        private string cachedVersionAppleMobileDeviceSupport;
        private string cachedInstallDirAppleMobileDeviceSupport;
        private string cachedVersionAppleApplicationSupport;
        private string cachedInstallDirAppleApplicationSupport;

        /// <summary>
        /// The returned count is read two ways. A value above zero means a device is present, and
        /// the same value becomes the StringBuilder capacity and the length passed to
        /// GetConnectedDeviceInfo.
        /// </summary>
        [DllImport("libimobiledevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 GetConnectedDevice();

        /// <summary>
        /// Takes the device's UniqueDeviceID. Callers treat zero or more as success and a negative
        /// value as a failed lockdown.
        /// </summary>
        [DllImport("libimobiledevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 LockdownDevice(String udid);

        /// <summary>
        /// Fills the builder with the device's plist XML, using the length from GetConnectedDevice.
        /// Callers treat a false result as no details read.
        /// </summary>
        [DllImport("libimobiledevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern Boolean GetConnectedDeviceInfo(StringBuilder plist, Int32 plistLenght);

        /// <summary>
        /// Blocks until the native backup returns. The negotiator is marshalled both in and out, so
        /// its cancel field can be read afterwards. A negative result is a failure, and -105 is
        /// handled as lack of storage space.
        /// </summary>
        [DllImport("libimobiledevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 BackupDevice([In, Out] WorkProgressInteropNegotiator negotiator, String udid, String backup_directory);

        /// <summary>
        /// Called before GetLatestErrorMessage to size its buffer. A zero length means no message
        /// is fetched.
        /// </summary>
        [DllImport("libimobiledevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetLatestErrorMessageLenght();

        [DllImport("libimobiledevice.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean GetLatestErrorMessage(StringBuilder error_message);

        /// <summary>
        /// Passed to BackupDevice as a sequential block of two function pointers followed by a
        /// flag. reportProgress forwards to the worker's ReportProgress, and cancellationPending
        /// answers with its CancellationPending. Under LayoutKind.Sequential the field order is the
        /// memory layout handed over, so reordering the fields changes what BackupDevice receives.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class WorkProgressInteropNegotiator
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public ReportProgressCallback reportProgress;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public CancellationPendingCallback cancellationPending;

            public bool cancel;
        }

        /// <summary>
        /// BackgroundWorker.ReportProgress(int, object) binds to this delegate because a string
        /// argument fits an object parameter. The message therefore arrives as UserState, which
        /// creatingBackupForConnectedDeviceReportProgressStatus does not read.
        /// </summary>
        private delegate void ReportProgressCallback(int percentage, String message);
        private delegate bool CancellationPendingCallback();

        // flag that shows that Cancel button was pressed
        // on encrypted screen
        public bool IsEncryptedBackupAndCanceled { get; set; }
        /// <summary>
        /// StartCreatingBackupForConnectedDevice resets this flag to false together with
        /// IsEncryptedBackupAndCanceled. creatingBackupForConnectedDeviceComplete reads
        /// IsEncryptedBackupAndCanceled to choose between the connected-device screen and the main
        /// module.
        /// </summary>
        public bool IsEncryptedBackupDialogWindowClosed { get; set; }

        // cannot refresh main region if new view is based on same UserControl
        // currectly we use methodology where we create new control
        // and throw the old one than refresh region
        public String latestDisplayedScreen { get; set; }

        /// <summary>
        /// Only stores the injected services. The buttons panel view, the workers and the timer are
        /// created later by the Start methods.
        /// </summary>
        public ConnectedDeviceProvider(ILoggerFacade logger, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IApplicationCore applicationCore, IRegionManager regionManager,
                            IServiceLocator serviceLocator, IRegionsService regionsService, IEncryptedBackupMainWindow encryptedBackupMainWindow, IBackupConnectorService backupConnectorService, IIOSBackupLoaderService backupLoaderService, IAnalyticsApi analyticsApi)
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

        #region SearchingForConnectedDevice
        /// <summary>
        /// Preset results reused by every poll of the search worker, so one instance may be
        /// reported many times. The progress handler reads only their type. Success kinds carry
        /// ResultCode 0 and the others -1.
        /// </summary>
        private DeviceOperationResult deviceFound = new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceSuccessfullyFound, ResultCode = 0 };
        private DeviceOperationResult deviceNotFound = new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceNotFound, ResultCode = -1 };
        private DeviceOperationResult deviceLockdowndSuccess = new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceLockdowndSuccess, ResultCode = 0 };
        private DeviceOperationResult deviceLockdowndFailed = new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceLockdowndFailed, ResultCode = -1 };
        private DeviceOperationResult deviceSwNotInstalled = new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceSwNotInstalled, ResultCode = -1 };
        /// <summary>
        /// Resolves the buttons panel view first because the progress handler reads it, then wires
        /// a new worker to its three handlers and starts it. It is also called to restart the
        /// search after a worker error and after a -105 backup failure. It does not check whether
        /// an earlier worker is still running.
        /// </summary>
        public void StartSearchingForConnectedDevice()
        {
            recoveryFromButtonsPanelControlView = ServiceLocator.Current.GetInstance<IRecoveryFromButtonsPanelControlView>();
            searchingForConnectedDeviceBackgroundWorker = new BackgroundWorker();
            searchingForConnectedDeviceBackgroundWorker.WorkerSupportsCancellation = true;
            searchingForConnectedDeviceBackgroundWorker.WorkerReportsProgress = true;
            searchingForConnectedDeviceBackgroundWorker.DoWork += new DoWorkEventHandler(this.searchingForConnectedDeviceDoWork);
            searchingForConnectedDeviceBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.searchingForConnectedDeviceComplete);
            searchingForConnectedDeviceBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.searchingForConnectedDeviceReportProgress);
            searchingForConnectedDeviceBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Returns false before the first search starts and after the worker has ended, including
        /// an ending by cancellation.
        /// </summary>
        public Boolean IsSearchingForConnectedDeviceBackgroundWorkerBusy()
        {
            if ((searchingForConnectedDeviceBackgroundWorker != null) && searchingForConnectedDeviceBackgroundWorker.IsBusy)
                return true;
            return false;
        }

        /// <summary>
        /// The search loop ends through cancellation or an error, and all screen changes happen in
        /// the progress handler. After an error the error is logged and the search starts again.
        /// </summary>
        public void searchingForConnectedDeviceComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // A run ended by StopSearchingForConnectedDevice arrives with Cancelled set and no
            // error, so it is not restarted. An exception from searchingForConnectedDeviceDoWork
            // arrives as e.Error, for example one thrown by a native call or by code outside its
            // plist try block, and starts a fresh worker.
            if (e.Error != null)
            {
                logger.Log(e.Error.ToString(), Category.Exception, Priority.Medium);
                StartSearchingForConnectedDevice();
            }
        }

        /// <summary>
        /// Each result kind maps to one screen: DeviceSwNotInstalled to the software screen,
        /// DeviceSuccessfullyFound to the connecting screen, DeviceNotFound to the connect screen,
        /// DeviceLockdowndSuccess to the connected screen and DeviceLockdowndFailed to
        /// ITrustComputerControlView. A branch acts only when latestDisplayedScreen names a
        /// different view, so repeated reports from the two-second poll do nothing. For example, a
        /// second DeviceNotFound while IConnectDeviceControlView is recorded returns without
        /// touching the region.
        /// </summary>
        public void searchingForConnectedDeviceReportProgress(object sender, ProgressChangedEventArgs e)
        {
            // no code should be placed here in case Backup button is pressed
            // backup procedure is running but we need to visualy display the backup panel
            if (recoveryFromButtonsPanelControlView.IsRecoveryFromDeviceSelected==false)
                return;

            // lets load screen dynamicly
            DeviceOperationResult deviceOperationResult = (DeviceOperationResult)e.UserState;            

            if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceSwNotInstalled))
            {
                // check if device is already loaded in MainContentRegion
                if (!typeof(IDeviceSwNotInstalledControlView).ToString().Equals(latestDisplayedScreen))
                {
                    // Views are kept in the region under their interface's type-name string, so
                    // GetView finds a view added by an earlier report; a new one is resolved and
                    // added only when none exists. If the view exists and is already active,
                    // latestDisplayedScreen stays unchanged while the analytics event below is
                    // still published.
                    IRegion region = regionManager.Regions["MainCenterContentRegion"];
                    Object resultingView = region.GetView(typeof(IDeviceSwNotInstalledControlView).ToString());

                    if (resultingView != null)
                    {

                        if (region.ActiveViews.Contains(resultingView) == false)
                        {
                            region.Activate(resultingView);
                            // updated latest displayed screen
                            latestDisplayedScreen = typeof(IDeviceSwNotInstalledControlView).ToString();
                        }
                    }
                    else
                    {
                        resultingView = serviceLocator.GetInstance<IDeviceSwNotInstalledControlView>();
                        region.Add(resultingView, typeof(IDeviceSwNotInstalledControlView).ToString());

                        // updated latest displayed screen
                        latestDisplayedScreen = typeof(IDeviceSwNotInstalledControlView).ToString();

                        region.Activate(resultingView);
                    }

                    analyticsApi.PublishMessageEvent("ITunesNotInstalledScreen");
                    return;
                }
            }
            else if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceSuccessfullyFound))
            {
                // check if device is already loaded in MainContentRegion
                if (!typeof(ITrustComputerControlView).ToString().Equals(latestDisplayedScreen) &&
                    !typeof(IDeviceConnectedControlView).ToString().Equals(latestDisplayedScreen) &&
                    !typeof(IDeviceIsConnectingControlView).ToString().Equals(latestDisplayedScreen))
                {
                    // The guard above also skips this branch while the trust or connected screen
                    // is recorded. Each poll reports DeviceSuccessfullyFound before its lockdown
                    // result, so without that guard the screen would flip back to connecting every
                    // two seconds.
                    IRegion region = regionManager.Regions["MainCenterContentRegion"];
                    Object resultingView = region.GetView(typeof(IDeviceIsConnectingControlView).ToString());

                    if (resultingView != null)
                    {

                        if (region.ActiveViews.Contains(resultingView) == false)
                        {
                            region.Activate(resultingView);
                            // updated latest displayed screen
                            latestDisplayedScreen = typeof(IDeviceIsConnectingControlView).ToString();
                        }
                    }
                    else
                    {
                        resultingView = serviceLocator.GetInstance<IDeviceIsConnectingControlView>();
                        region.Add(resultingView, typeof(IDeviceIsConnectingControlView).ToString());

                        // updated latest displayed screen
                        latestDisplayedScreen = typeof(IDeviceIsConnectingControlView).ToString();

                        region.Activate(resultingView);
                    }

                    analyticsApi.PublishMessageEvent("DeviceIsConnectingScreen");
                    return;
                }
            }
            else if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceNotFound))
            {
                // check if device is already loaded in MainContentRegion
                if (!typeof(IConnectDeviceControlView).ToString().Equals(latestDisplayedScreen))
                {
                    // Shown when GetConnectedDevice returns zero or less, including after the
                    // device is unplugged while any later screen is showing.
                    IRegion region = regionManager.Regions["MainCenterContentRegion"];
                    Object resultingView = region.GetView(typeof(IConnectDeviceControlView).ToString());

                    if (resultingView != null)
                    {

                        if (region.ActiveViews.Contains(resultingView) == false)
                        {
                            region.Activate(resultingView);
                            // updated latest displayed screen
                            latestDisplayedScreen = typeof(IConnectDeviceControlView).ToString();
                        }
                    }
                    else
                    {
                        resultingView = serviceLocator.GetInstance<IConnectDeviceControlView>();
                        region.Add(resultingView, typeof(IConnectDeviceControlView).ToString());

                        // updated latest displayed screen
                        latestDisplayedScreen = typeof(IConnectDeviceControlView).ToString();

                        region.Activate(resultingView);
                    }

                    analyticsApi.PublishMessageEvent("ConnectYourDeviceScreen");
                    return;
                }

            }
            else if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceLockdowndSuccess))
            {
                // check if device is already loaded in MainContentRegion
                if (!typeof(IDeviceConnectedControlView).ToString().Equals(latestDisplayedScreen))
                {
                    DeviceOperationResult deviceLockdowndSuccess = new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceLockdowndSuccess, ResultCode = 0 };
                    if(deviceLockdowndSuccess.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceLockdowndSuccess))
                    {
                        // After activation the view is refreshed with regionsService.DeviceInfo,
                        // which the worker stored before reporting this result. The cast below
                        // requires the region's view under this name to implement
                        // IDeviceConnectedControlView.
                        IRegion region = regionManager.Regions["MainCenterContentRegion"];
                        Object resultingView = region.GetView(typeof(IDeviceConnectedControlView).ToString());

                        if (resultingView != null)
                        {

                            if (region.ActiveViews.Contains(resultingView) == false)
                            {
                                region.Activate(resultingView);
                                // updated latest displayed screen
                                latestDisplayedScreen = typeof(IDeviceConnectedControlView).ToString();
                            }
                        }
                        else
                        {
                            resultingView = serviceLocator.GetInstance<IDeviceConnectedControlView>();
                            region.Add(resultingView, typeof(IDeviceConnectedControlView).ToString());
                            region.Activate(resultingView);

                            // updated latest displayed screen
                            latestDisplayedScreen = typeof(IDeviceConnectedControlView).ToString();
                        }

                        ((IDeviceConnectedControlView)resultingView).RefreshDeviceInfo(regionsService.DeviceInfo);

                        analyticsApi.PublishMessageEvent("DeviceConnectedScreen");
                        return;
                    }
                }
            }
            else if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceLockdowndFailed))
            {
                // check if device is already loaded in MainContentRegion
                if (!typeof(ITrustComputerControlView).ToString().Equals(latestDisplayedScreen))
                {
                    // Reached when LockdownDevice returns a negative value. Each later poll
                    // repeats the lockdown, and the first success switches to the connected
                    // screen.
                    IRegion region = regionManager.Regions["MainCenterContentRegion"];
                    Object resultingView = region.GetView(typeof(ITrustComputerControlView).ToString());

                    if (resultingView != null)
                    {

                        if (region.ActiveViews.Contains(resultingView) == false)
                        {
                            region.Activate(resultingView);
                            // updated latest displayed screen
                            latestDisplayedScreen = typeof(ITrustComputerControlView).ToString();
                        }
                    }
                    else
                    {
                        resultingView = serviceLocator.GetInstance<ITrustComputerControlView>();
                        region.Add(resultingView, typeof(ITrustComputerControlView).ToString());
                        region.Activate(resultingView);

                        // updated latest displayed screen
                        latestDisplayedScreen = typeof(ITrustComputerControlView).ToString();
                    }

                    analyticsApi.PublishMessageEvent("DeviceNotTrustedScreen");
                    return;
                }
            }
        }

        /// <summary>
        /// Only sets the cancellation flag. searchingForConnectedDeviceDoWork checks it at the top
        /// of each pass, so a native call and the two-second sleep already under way still finish
        /// before the worker ends.
        /// </summary>
        public void StopSearchingForConnectedDevice()
        {
            if ((searchingForConnectedDeviceBackgroundWorker != null) && searchingForConnectedDeviceBackgroundWorker.IsBusy)
                searchingForConnectedDeviceBackgroundWorker.CancelAsync(); // doesn't 100% cancel the worker. It's just a flag
        }

        /// <summary>
        /// Each pass checks for cancellation, then for the Apple support software, then asks for a
        /// device. When one is present it reports DeviceSuccessfullyFound, parses the plist into
        /// regionsService.DeviceInfo, tries a lockdown and reports the outcome. Every pass,
        /// whatever its result, ends with a two-second sleep.
        /// </summary>
        private void searchingForConnectedDeviceDoWork(object sender, DoWorkEventArgs e)
        {
            while (e.Cancel == false)
            {
                if (((BackgroundWorker)sender).CancellationPending)
                {
                    // Setting e.Cancel both ends the while loop and marks the run as cancelled, so
                    // searchingForConnectedDeviceComplete sees no error and does not restart the
                    // search.
                    e.Cancel = true;
                }
                else
                {
                    // First we should check if software support has been successfully instlaled
                    // if not we should remind to the user to do so
                    if (String.IsNullOrEmpty(GetVersionAppleApplicationSupport()) || String.IsNullOrEmpty(GetVersionAppleMobileDeviceSupport()))
                    {
                        // Repeats on every pass until both versions are found. The version getters
                        // cache only non-empty values, so the registry is read again on each pass
                        // until then, and not at all once both are cached.
                        searchingForConnectedDeviceBackgroundWorker.ReportProgress(0, deviceSwNotInstalled);
                    }
                    else
                    {
                        // The count is also the plist buffer size. Trace: a result of 0 or less
                        // reports DeviceNotFound, while 1500 reports DeviceSuccessfullyFound and
                        // allocates a 1500-character builder for GetConnectedDeviceInfo.
                        Int32 connectedDevice = GetConnectedDevice();
                        if (connectedDevice > 0)
                        {
                            // Reported before the plist is read and the lockdown tried, so the
                            // connecting screen can appear while those calls run. If
                            // GetConnectedDeviceInfo then returns false, nothing more is reported
                            // on this pass.
                            searchingForConnectedDeviceBackgroundWorker.ReportProgress(0, deviceFound);
                            StringBuilder plist = new StringBuilder(connectedDevice);
                            if (GetConnectedDeviceInfo(plist, connectedDevice))
                            {
                                // A fresh DeviceInfo is built on each pass and stored only if
                                // parsing completes. On an exception the previous
                                // regionsService.DeviceInfo stays, and its DeviceId is used for
                                // the lockdown below.
                                DeviceInfo deviceInfo = new DeviceInfo();

                                try
                                {
                                    // Relay on https://plistsharp.codeplex.com/ library to load data
                                    // data is in xml format
                                    Plist extractedPlist = new Plist(plist);
                                    // The parsed plist is read as a dictionary, and a missing key
                                    // leaves the matching DeviceInfo property at its default.
                                    IDictionary dictionary = extractedPlist;

                                    if (dictionary.Contains("DeviceName"))
                                    {
                                        // the device name can contain characters like â € ™ that are replaced here
                                        String cleanedDeviceName = (String)dictionary["DeviceName"];
                                        // Removes two characters, turns a third into an apostrophe
                                        // and turns every double quote into an apostrophe, in that
                                        // order. For example, My "Phone" becomes My 'Phone'.
                                        cleanedDeviceName = cleanedDeviceName.Replace(((char)226).ToString(), "").Replace("€", "").Replace(((char)8482).ToString(), "'").Replace("\"", "'");
                                        deviceInfo.DeviceName = cleanedDeviceName;
                                    }
                                    if (dictionary.Contains("DeviceClass"))
                                    {
                                        // The plist's DeviceClass value goes into ProductType.
                                        deviceInfo.ProductType = (String)dictionary["DeviceClass"];
                                    }
                                    if (dictionary.Contains("UniqueDeviceID"))
                                    {
                                        deviceInfo.DeviceId = (String)dictionary["UniqueDeviceID"];
                                    }
                                    if (dictionary.Contains("HardwareModel"))
                                    {
                                        deviceInfo.DeviceModelNumber = (String)dictionary["HardwareModel"];
                                    }
                                    // The backup worker later reads DeviceId from this object, so
                                    // a backup targets the device seen by the latest successful
                                    // parse.
                                    regionsService.DeviceInfo = deviceInfo;
                                }
                                catch (Exception ex)
                                {
                                    logger.Log(ex.ToString(), Category.Exception, Priority.Medium);
                                }

                                // next let's try to lockdow a device which means trying to make a contact between iOS device and PC
                                Int32 lockdownedDevice = LockdownDevice(regionsService.DeviceInfo.DeviceId);
                                // The lockdown is repeated on every pass while a device is
                                // attached. Zero or more reports DeviceLockdowndSuccess, and a
                                // negative value reports DeviceLockdowndFailed.
                                if (lockdownedDevice >= 0)
                                {
                                    searchingForConnectedDeviceBackgroundWorker.ReportProgress(0, deviceLockdowndSuccess);
                                }
                                else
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
                }

                // we cannot work better because app will crash
                Thread.Sleep(2000);
            }
        }
        #endregion

        #region CreatingBackupForConnectedDevice
        /// <summary>
        /// Runs on the worker thread. It sets e.Result only when regionsService.DeviceInfo is
        /// present; the completion handler treats a missing result as a failed backup.
        /// </summary>
        private void creatingBackupForConnectedDevice_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker itself is bound into the negotiator's callbacks, so native progress and
            // cancellation checks go through its ReportProgress and CancellationPending.
            BackgroundWorker bw = sender as BackgroundWorker;
            WorkProgressInteropNegotiator negotiator = new WorkProgressInteropNegotiator();
            negotiator.reportProgress = new ReportProgressCallback(bw.ReportProgress);
            // StopCreatingBackupForConnectedDevice only sets CancellationPending, and this
            // callback is how that request reaches the native backup.
            negotiator.cancellationPending = new CancellationPendingCallback(() => { return bw.CancellationPending; });
            // A normal GCHandle keeps the negotiator, and the two delegates it references, from
            // being collected while BackupDevice may call them. It is freed only after
            // BackupDevice and any fallback have returned.
            GCHandle gc = GCHandle.Alloc(negotiator);

            // let's try to back up
            latestBackupPath = applicationConfigurationLoader.getApplicationConfiguration().CustomBackupFolder;
            if (regionsService.DeviceInfo!=null)
            {
                // Lockdown the device. After a device has been locked down it may be
                // accessed from other devices without the need to confirm any trust dialogs.
                Int32 lockdownResult = LockdownDevice(regionsService.DeviceInfo.DeviceId);
                // The lockdown result is only logged; the backup is attempted whatever it returns.
                logger.Log("LockdownStatus: " + lockdownResult, Category.Debug, Priority.Medium);

                // Backup the synced application replicate of the specified device to the
                // given directory on the host computer.
                this.KillAllProcessesRelatedToTheAppleBackupCreation();
                // Runs on the worker thread and blocks it until the backup ends. iTunes and
                // AppleMobileBackup are killed just before it. The success path below expects the
                // backup in a subfolder of latestBackupPath named by DeviceId.
                Int32 backupResult = BackupDevice(negotiator, regionsService.DeviceInfo.DeviceId, latestBackupPath);
                logger.Log("BackupDeviceStatus: " + backupResult, Category.Debug, Priority.Medium);
                if (backupResult >= 0)
                {
                    // Set first and replaced below if the finished backup cannot be read back.
                    e.Result = new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceBackupSuccess, ResultCode = 0 };

                    // For example, a CustomBackupFolder of D:\Backups and a DeviceId of abc give
                    // D:\Backups\abc, the folder handed to DeviceInfoInitializationFromBackup.
                    regionsService.DeviceInfo.BackupLocation = Path.Combine(latestBackupPath, regionsService.DeviceInfo.DeviceId);
                    IDeviceInfo initializedDeviceInfo = backupConnectorService.DeviceInfoInitializationFromBackup(regionsService.DeviceInfo.BackupLocation);
                    // A backup that cannot be read back counts as a failed one, and the details
                    // read from the live device are kept.
                    if (initializedDeviceInfo == null)
                        e.Result = new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceBackupFailed, ResultCode = -1 };
                    else
                        regionsService.DeviceInfo = initializedDeviceInfo;

                    // Filling up of required fields for the Encryted backup has been already done so
                    // all we need to do is just suggest password Dialog window
                    if (initializedDeviceInfo != null && regionsService.DeviceInfo.IOSBackup.IsEncrypted)
                    {
                        // Invoke waits for the UI thread and ShowDialog is modal, so this worker
                        // stays busy until the password dialog closes.
                        // creatingBackupForConnectedDeviceComplete, which reads
                        // IsEncryptedBackupAndCanceled, runs only after that.
                        regionsService.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            // Initiate MainWindow which will specify Backup Location
                            encryptedBackupMainWindow.IsInitiatedFromConnectedIOSDevicesView = true;
                            encryptedBackupMainWindow.CurrentRecoveryGroup = RecoveryGroup.Full;
                            encryptedBackupMainWindow.DeviceInfo = regionsService.DeviceInfo;

                            // trigger view based on the state
                            encryptedBackupMainWindow.ShowPageAccordingToState(GuiOperationState.DisplayEnterPasswordView);
                            encryptedBackupMainWindow.ShowDialog();     
                        }));
                    }
                }
                else
                {
                    // lets make a decision based on the cause of the error
                    if (backupResult==-105) // lack of storage space
                    {
                        // Keeps -105 in ResultCode so creatingBackupForConnectedDeviceComplete
                        // takes its not-enough-space branch; no fallback is tried for this code.
                        e.Result = new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceBackupFailed, ResultCode = backupResult };
                    }
                    else
                    {
                        // For iPhone 4 iOS 6 BackupDevice fails !!! This is smth that developer doesn't handle
                        // we need to re-route this request to AppleMobileBackup.exe individual software as it
                        // is featured in iTunes software
                        Boolean executedThroughAppleMobileBackupService = ExecuteBackupThroughAppleMobileBackupService(ref bw);
                        // Any other negative code goes to the fallback. The native code is kept as
                        // ResultCode even on success, so a native -1 followed by a working
                        // fallback is reported as DeviceBackupSuccess with code -1. That gives the
                        // analytics message DeviceBackup [DeviceBackupSuccess,-1].
                        if (executedThroughAppleMobileBackupService)
                        {
                            e.Result = new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceBackupSuccess, ResultCode = backupResult };
                        }
                        else
                        {
                            e.Result = new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceBackupFailed, ResultCode = backupResult };
                        }
                    }
                }
            }

            // Freed only after all native and fallback work has returned, since the callbacks must
            // stay reachable until then.
            gc.Free();
            // Copies the cancel flag marshalled back from BackupDevice. When it is true the
            // completion handler sees Cancelled; reading e.Result would then throw, so that
            // handler treats the run as a failed backup.
            e.Cancel = negotiator.cancel;
        }

        /// <summary>
        /// Receives native progress through the negotiator, plus the 50 and 100 reported by the
        /// fallback. Each report resolves the view model again and sets only Percentage.
        /// </summary>
        public void creatingBackupForConnectedDeviceReportProgressStatus(object sender, ProgressChangedEventArgs e)
        {
            var viewModel = ServiceLocator.Current.GetInstance<IAnalysingDeviceControlViewModel>();
            viewModel.Percentage = e.ProgressPercentage;
        }

        public void creatingBackupForConnectedDeviceComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Stopped first so the countdown ends whatever the outcome. timer is set by
            // StartCreatingBackupForConnectedDevice, which must have started this worker.
            timer.Stop();
            // A cancelled or faulted worker, or one that found no device, has no readable result: it counts as a failed backup.
            DeviceOperationResult deviceOperationResult = (e.Cancelled || e.Error != null ? null : (DeviceOperationResult)e.Result) ?? new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceBackupFailed, ResultCode = -1 };
            
            // check if it is initiated for an encrypted iOS device
            // otherwise just display a progress bar

            if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceBackupSuccess))
            {
                // On success, IsEncryptedBackupAndCanceled decides the next screen. When it is
                // set, the connected-device screen is shown again in the same way as in the search
                // progress handler. Otherwise the main module is loaded and recovery from the new
                // backup begins. The message names the type and code, for example DeviceBackup
                // [DeviceBackupSuccess,0].
                analyticsApi.PublishMessageEvent("DeviceBackup [" + deviceOperationResult.DeviceOperationResultType + "," + deviceOperationResult.ResultCode + "]");

                // except for the encryption flow we should allways skip the below block from executing 
                if (IsEncryptedBackupAndCanceled)
                {
                    IRegion region = regionManager.Regions["MainCenterContentRegion"];
                    Object resultingView = region.GetView(typeof(IDeviceConnectedControlView).ToString());

                    if (resultingView != null)
                    {

                        if (region.ActiveViews.Contains(resultingView) == false)
                        {
                            region.Activate(resultingView);
                            // updated latest displayed screen
                            latestDisplayedScreen = typeof(IDeviceConnectedControlView).ToString();
                        }
                    }
                    else
                    {
                        resultingView = serviceLocator.GetInstance<IDeviceConnectedControlView>();
                        region.Add(resultingView, typeof(IDeviceConnectedControlView).ToString());
                        region.Activate(resultingView);

                        // updated latest displayed screen
                        latestDisplayedScreen = typeof(IDeviceConnectedControlView).ToString();
                    }
                }
                else
                {
                    // Before we start resource and perfomance intensive
                    // iOS backup loading we can already load the main window
                    regionsService.LoadMainModuleButtonsAndView();

                    // Trigger refresh on event for the RecoveryFromDeviceView
                    regionsService.InitiateRecoveryFromBackup(true);
                }
            }
            else
            {
                // 1. Check for Critical Error
                if (deviceOperationResult.DeviceOperationResultType.Equals(DeviceOperationResultType.DeviceBackupFailed) && deviceOperationResult.ResultCode == -105)
                {
                    // Records the software screen as shown without activating it. The restarted
                    // search then treats a DeviceSwNotInstalled report as already displayed, while
                    // other results still switch screens.
                    latestDisplayedScreen = typeof(IDeviceSwNotInstalledControlView).ToString();

                    // The native error text is fetched in two calls: first its length, then the
                    // message into a builder of that capacity. A zero length skips both the
                    // message and the not-enough-space box.
                    uint messageLength = GetLatestErrorMessageLenght();
                    if (messageLength > 0)
                    {
                        StringBuilder errorMessage = new StringBuilder((Int32)messageLength);
                        if (GetLatestErrorMessage(errorMessage))
                        {
                            String message = errorMessage.ToString();

                            analyticsApi.PublishBackupFailed(message, deviceOperationResult.ResultCode, regionsService.DeviceInfo);
                            logger.Log("Backup failed: " + message, Category.Warn, Priority.High);
                            
                            // Lets get the size of required space to store bs
                            String requiredSize = NotEnoughSpaceErrorMessageToBytesRequired(message);

                            // lets display an error code instead of TestBox
                            var deviceConnectedControlView = serviceLocator.GetInstance<IDeviceConnectedControlView>();
                            // The size comes from NotEnoughSpaceErrorMessageToBytesRequired and is
                            // empty when the message cannot be parsed. Path.GetPathRoot turns a
                            // latestBackupPath of D:\Backups into D:\.
                            deviceConnectedControlView.ShowNotEnoughFreeSpaceTextBox(requiredSize, Path.GetPathRoot(latestBackupPath));
                        }
                    }

                    // start searching for iDevice again
                    StartSearchingForConnectedDevice();

                    // Leaves before the generic failure handling, so the software screen is not
                    // activated for a storage failure.
                    return; // don't perform rest below
                }


                // Every other failure lands here, including a cancelled or faulted worker, which
                // arrives as DeviceBackupFailed with code -1. It logs any native error, publishes
                // the result and shows the software screen unless latestDisplayedScreen already
                // names it. Unlike the storage branch, this path does not restart the search.
                uint messageLength2 = GetLatestErrorMessageLenght();
                if (messageLength2 > 0)
                {
                    StringBuilder errorMessage = new StringBuilder((Int32)messageLength2);
                    if (GetLatestErrorMessage(errorMessage))
                    {
                        String message = errorMessage.ToString();
                        analyticsApi.PublishBackupFailed(message, deviceOperationResult.ResultCode, regionsService.DeviceInfo);
                        logger.Log("Backup failed: " + message, Category.Warn, Priority.High); ;
                    }
                }

                analyticsApi.PublishMessageEvent("DeviceBackup [" + deviceOperationResult.DeviceOperationResultType + "," + deviceOperationResult.ResultCode + "]");
                // lets notify end-user that iTunes software must be installed from appropriate View as always
                if (!typeof(IDeviceSwNotInstalledControlView).ToString().Equals(latestDisplayedScreen))
                {
                    IRegion region = regionManager.Regions["MainCenterContentRegion"];
                    Object resultingView = region.GetView(typeof(IDeviceSwNotInstalledControlView).ToString());

                    if (resultingView != null)
                    {
                        if (region.ActiveViews.Contains(resultingView) == false)
                        {
                            region.Activate(resultingView);

                            // updated latest displayed screen
                            latestDisplayedScreen = typeof(IDeviceSwNotInstalledControlView).ToString();
                        }
                    }
                    else
                    {
                        resultingView = serviceLocator.GetInstance<IDeviceSwNotInstalledControlView>();
                        region.Add(resultingView, typeof(IDeviceSwNotInstalledControlView).ToString());

                        // updated latest displayed screen
                        latestDisplayedScreen = typeof(IDeviceSwNotInstalledControlView).ToString();

                        region.Activate(resultingView);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up iTunes first and AppleMobileBackup second, kills each running instance and
        /// waits two seconds after each kill. An exception from the lookup or from Kill is logged
        /// and stops the remaining kills, for example Kill on a process that has already exited.
        /// When called from the backup worker, the waits block only that thread.
        /// </summary>
        public void KillAllProcessesRelatedToTheAppleBackupCreation()
        {
            try
            {
                Process[] iTunessProcess = Process.GetProcessesByName("iTunes");
                if (iTunessProcess.Length > 0)
                {
                    foreach (Process process in iTunessProcess)
                    {
                        process.Kill();
                        logger.Log("Process iTunes is running and will be killed ...", Category.Debug, Priority.Low);
                        Thread.Sleep(2000);
                    }
                }

                Process[] appleMobileBackupProcess = Process.GetProcessesByName("AppleMobileBackup");
                if (appleMobileBackupProcess.Length > 0)
                {
                    foreach (Process process in appleMobileBackupProcess)
                    {
                        process.Kill();
                        logger.Log("Process AppleMobileBackup is running and will be killed ...", Category.Debug, Priority.Low);
                        Thread.Sleep(2000);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Reports 50 before starting the tool and 100 when it exits. Success is judged only by
        /// whether the backup folder can be read back afterwards; the tool's exit code is not read.
        /// Returns false when the folder cannot be read or when any step throws.
        /// </summary>
        public Boolean ExecuteBackupThroughAppleMobileBackupService(ref BackgroundWorker bw)
        {
            try
            {
                bw.ReportProgress(50);

                logger.Log("Trying to backup device through AppleMobileBackupEXE", Category.Debug, Priority.Medium);
                KillAllProcessesRelatedToTheAppleBackupCreation();

                String latestBackupPath = applicationConfigurationLoader.getApplicationConfiguration().CustomBackupFolder;
                // The install directory is joined to the file name with no separator added, so the
                // cached InstallDir must end with one. It is set only by
                // GetVersionAppleMobileDeviceSupport.
                String appleMobileBackupEXEPath = cachedInstallDirAppleMobileDeviceSupport + "AppleMobileBackup.exe";
                logger.Log("AppleMobileBackupEXEPath: " + appleMobileBackupEXEPath, Category.Debug, Priority.Medium);

                // With a DeviceId of abc and a backup folder of D:\Backups\, QuoteArgument gives
                // the arguments --backup --target "abc" --root "D:\Backups\\". Output and error
                // are redirected so their lines can be logged below.
                Process cmd = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = "\"" + appleMobileBackupEXEPath + "\"",
                        Arguments = " --backup --target " + QuoteArgument(regionsService.DeviceInfo.DeviceId) + " --root " + QuoteArgument(latestBackupPath),
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                        Verb = "runas"
                    }
                };
                cmd.Start();
                // The tool is killed on shutdown if it still runs then.
                serviceLocator.GetInstance<IEventAggregator>().GetEvent<AddProcessToKillOnShutdownEvent>().Publish(new AddProcessToKillOnShutdownEvent { Process = cmd });
                // Both streams are read while the tool runs, so a full pipe cannot block it, and
                // their lines are logged after it has exited.
                Task<String> standardError = cmd.StandardError.ReadToEndAsync();
                Task<String> standardOutput = cmd.StandardOutput.ReadToEndAsync();
                // Blocks the worker thread until the tool exits, with no time limit.
                cmd.WaitForExit();
                bw.ReportProgress(100);

                // Each error line is logged and published as a backup failure with code -999. None
                // of them by itself makes this method return false.
                StringReader errorReader = new StringReader(standardError.Result);
                while (errorReader.Peek() != -1)
                {
                    String strLine = errorReader.ReadLine();
                    logger.Log(strLine, Category.Exception, Priority.High);
                    analyticsApi.PublishBackupFailed(strLine, -999, regionsService.DeviceInfo);
                }

                // Output lines are logged only, at the debug category.
                StringReader outputReader = new StringReader(standardOutput.Result);
                while (outputReader.Peek() != -1)
                {
                    String strLine = outputReader.ReadLine();
                    logger.Log(strLine, Category.Debug, Priority.High);
                }

                
                // Uses the same subfolder scheme as the native path: the folder named by DeviceId
                // under the backup root.
                regionsService.DeviceInfo.BackupLocation = Path.Combine(latestBackupPath, regionsService.DeviceInfo.DeviceId);
                IDeviceInfo initializedDeviceInfo = backupConnectorService.DeviceInfoInitializationFromBackup(regionsService.DeviceInfo.BackupLocation);
                if (initializedDeviceInfo != null)
                {
                    regionsService.DeviceInfo = initializedDeviceInfo;

                    // Filling up of required fields for the Encryted backup has been already done so
                    // all we need to do is just suggest password Dialog window
                    if (regionsService.DeviceInfo.IOSBackup.IsEncrypted)
                    {
                        // As in the native path, the worker waits here on the modal password
                        // dialog before returning true.
                        regionsService.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            // Initiate MainWindow which will specify Backup Location
                            encryptedBackupMainWindow.IsInitiatedFromConnectedIOSDevicesView = true;
                            encryptedBackupMainWindow.CurrentRecoveryGroup = RecoveryGroup.Full;
                            encryptedBackupMainWindow.DeviceInfo = regionsService.DeviceInfo;

                            // trigger view based on the state
                            encryptedBackupMainWindow.ShowPageAccordingToState(GuiOperationState.DisplayEnterPasswordView);
                            encryptedBackupMainWindow.ShowDialog();
                        }));
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }
            return false;
        }

        /// <summary>
        /// Drops any double quotes, then doubles a single trailing backslash so it does not escape
        /// the closing quote under Windows command-line parsing. Null becomes a pair of empty
        /// quotes. For example, C:\Backups\ becomes "C:\Backups\\" and abc becomes "abc".
        /// </summary>
        private static String QuoteArgument(String value)
        {
            String cleaned = (value ?? String.Empty).Replace("\"", String.Empty);
            if (cleaned.EndsWith("\\"))
                cleaned += "\\";
            return "\"" + cleaned + "\"";
        }

        /// <summary>
        /// Resets both encrypted-backup flags, starts the one-second countdown, closes iTunes
        /// through applicationCore and starts a fresh backup worker. The DispatcherTimer ticks on
        /// the dispatcher of the calling thread, so Timer_Tick updates the view model there. The
        /// search worker is not stopped here.
        /// </summary>
        public void StartCreatingBackupForConnectedDevice()
        {
            this.IsEncryptedBackupAndCanceled = false;
            this.IsEncryptedBackupDialogWindowClosed = false;

            // start timer
            CurrentTime = DefaultTime;
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += new EventHandler(Timer_Tick);
            timer.Start();

            // still are not able to communicate via USB
            applicationCore.KillITunessProcess();

            creatingBackupForConnectedDeviceBackgroundWorker = new BackgroundWorker();
            creatingBackupForConnectedDeviceBackgroundWorker.WorkerReportsProgress = true;
            creatingBackupForConnectedDeviceBackgroundWorker.WorkerSupportsCancellation = true;
            creatingBackupForConnectedDeviceBackgroundWorker.DoWork += new DoWorkEventHandler(this.creatingBackupForConnectedDevice_DoWork);
            creatingBackupForConnectedDeviceBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.creatingBackupForConnectedDeviceReportProgressStatus);
            creatingBackupForConnectedDeviceBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.creatingBackupForConnectedDeviceComplete);
            creatingBackupForConnectedDeviceBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Trace with DefaultTime 300: the first tick sets 299 and shows 4 minutes 59 seconds. The
        /// tick that finds 0 resets it to 300 without updating the label, so the next tick shows 4
        /// minutes 59 seconds again. The countdown repeats until the completion handler stops the
        /// timer.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Updating the Label which displays the current second
            if (CurrentTime > 0)
            {
                CurrentTime--;
                var viewModel = ServiceLocator.Current.GetInstance<IAnalysingDeviceControlViewModel>();
                viewModel.Remains = String.Format("Remaining time: {0} minutes {1} seconds", (CurrentTime / 60), (CurrentTime % 60));
            }
            else
                CurrentTime = DefaultTime;
        }

        /// <summary>
        /// Only sets CancellationPending. The native backup learns of it through the negotiator's
        /// callback, but the AppleMobileBackup fallback and an open password dialog are not
        /// interrupted by it.
        /// </summary>
        public void StopCreatingBackupForConnectedDevice()
        {
            if ((creatingBackupForConnectedDeviceBackgroundWorker != null) && creatingBackupForConnectedDeviceBackgroundWorker.IsBusy)
                creatingBackupForConnectedDeviceBackgroundWorker.CancelAsync(); // doesn't 100% cancel the worker. It's just a flag
        }
        #endregion

        /// <summary>
        /// Cancels only the search worker; a running backup worker and the countdown timer keep
        /// going.
        /// </summary>
        public void StopAllBackgroundProcesses()
        {
            StopSearchingForConnectedDevice();
        }

        /// <summary>
        /// Reads Version and InstallDir from the Apple Mobile Device Support key through
        /// Registry.LocalMachine. When no version results, it reads both again through
        /// Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64, replacing the install
        /// directory too. Only a non-empty version counts as cached. The search worker calls this
        /// on every pass and treats an empty result as software not installed.
        /// </summary>
        public String GetVersionAppleMobileDeviceSupport()
        {
            if (String.IsNullOrEmpty(cachedVersionAppleMobileDeviceSupport))
            {
                RegistryKey key = Registry.LocalMachine;
                key = key.OpenSubKey("SOFTWARE\\Apple Inc.\\Apple Mobile Device Support");
                if (key != null)
                {
                    cachedVersionAppleMobileDeviceSupport = (String)key.GetValue("Version");
                    cachedInstallDirAppleMobileDeviceSupport = (String)key.GetValue("InstallDir");
                }

                // if value is still empty
                if (String.IsNullOrEmpty(cachedVersionAppleMobileDeviceSupport))
                {
                    cachedVersionAppleMobileDeviceSupport = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64(Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Apple Inc.\\Apple Mobile Device Support", "Version");
                    cachedInstallDirAppleMobileDeviceSupport = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64(Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Apple Inc.\\Apple Mobile Device Support", "InstallDir");
                }

            }
            return cachedVersionAppleMobileDeviceSupport;
        }

        /// <summary>
        /// Same lookup for the Apple Application Support key, caching its version and install
        /// directory the same way.
        /// </summary>
        public String GetVersionAppleApplicationSupport()
        {
            if (String.IsNullOrEmpty(cachedVersionAppleApplicationSupport))
            {

                RegistryKey key = Registry.LocalMachine;
                key = key.OpenSubKey("SOFTWARE\\Apple Inc.\\Apple Application Support");
                if (key != null)
                {
                    cachedVersionAppleApplicationSupport = (String)key.GetValue("Version");
                    cachedInstallDirAppleApplicationSupport = (String)key.GetValue("InstallDir");
                }

                // if value is still empty
                if (String.IsNullOrEmpty(cachedVersionAppleApplicationSupport))
                {
                    cachedVersionAppleApplicationSupport = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64(Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Apple Inc.\\Apple Application Support", "Version");
                    cachedInstallDirAppleApplicationSupport = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64(Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Apple Inc.\\Apple Application Support", "InstallDir");
                }
            }
            return cachedVersionAppleApplicationSupport;
        }

        /// <summary>
        /// Makes one synchronous probe, with no lockdown and no progress reports. It returns
        /// DeviceSuccessfullyFound whenever the plist could be fetched, even if parsing throws. It
        /// stores only DeviceName and UniqueDeviceID, without the name cleaning the search worker
        /// applies. A count of zero or less, or a failed fetch, gives DeviceNotFound with
        /// ResultCode -1.
        /// </summary>
        public DeviceOperationResult TryConnectToDevice()
        {
            Int32 connectedDevice = GetConnectedDevice();
            if (connectedDevice > 0)
            {
                StringBuilder plist = new StringBuilder(connectedDevice);
                if (GetConnectedDeviceInfo(plist, connectedDevice))
                {
                    DeviceInfo deviceInfo = new DeviceInfo();

                    try
                    {
                        // Relay on https://plistsharp.codeplex.com/ library to load data
                        // data is in xml format
                        Plist extractedPlist = new Plist(plist);
                        IDictionary dictionary = extractedPlist;

                        if (dictionary.Contains("DeviceName"))
                        {
                            deviceInfo.DeviceName = (String)dictionary["DeviceName"];
                        }
                        if (dictionary.Contains("UniqueDeviceID"))
                        {
                            deviceInfo.DeviceId = (String)dictionary["UniqueDeviceID"];
                        }
                        regionsService.DeviceInfo = deviceInfo;
                    }
                    catch (Exception ex)
                    {
                        logger.Log(ex.ToString(), Category.Exception, Priority.Medium);
                    }

                    return new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceSuccessfullyFound, ResultCode = 0 };
                }
                else
                {
                    return new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceNotFound, ResultCode = -1 };
                }
            }
            else
            {
                return new DeviceOperationResult { DeviceOperationResultType = DeviceOperationResultType.DeviceNotFound, ResultCode = -1 };
            }
        }

        /// <summary>
        /// Takes the text between the last " &lt; " and the last ") (MBErrorDomain/105)" of the
        /// native error message and formats it with StringUtils.BytesToString. When that text holds
        /// two figures joined by " + ", they are added first. Missing markers, or text that
        /// long.Parse rejects, give an empty string.
        /// </summary>
        public String NotEnoughSpaceErrorMessageToBytesRequired(String message)
        {
            String requiredSize = String.Empty;
            // " -> com.apple.AFC (OS x, 305)
            int startIndex = message.LastIndexOf(" < ");
            // A marker at position 0 is treated as missing; otherwise the index moves past the
            // three marker characters.
            if (startIndex > 0)
                startIndex = startIndex + 3;
            int endIndex = message.LastIndexOf(") (MBErrorDomain/105)");
            if (startIndex > 0 && endIndex > startIndex)
            {
                String extractedSpace = message.Substring(startIndex, endIndex - startIndex);

                // For example, "... < 1000 + 2500) (MBErrorDomain/105)" yields "1000 + 2500",
                // which splits into 1000 and 2500 for a total of 3500 bytes. Without " + ", the
                // whole text is parsed as one number.
                int startIndex22 = extractedSpace.LastIndexOf(" + ");
                if (startIndex22 > 0)
                {
                    String extractedFreeSpaceFormat = extractedSpace.Substring(0, startIndex22);
                    String extractedRequiredSpaceFormat = extractedSpace.Substring(startIndex22 + 3);

                    try
                    {
                        long extractedFreeSpace = long.Parse(extractedFreeSpaceFormat);
                        long extractedRequiredSpace = long.Parse(extractedRequiredSpaceFormat);
                        long totalRequired = extractedFreeSpace + extractedRequiredSpace;
                        // Debug.WriteLine is compiled only into builds that define DEBUG.
                        Debug.WriteLine("Required: " + StringUtils.BytesToString(totalRequired));
                        requiredSize = StringUtils.BytesToString(totalRequired);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        long totalRequired = long.Parse(extractedSpace);
                        Debug.WriteLine("Required: " + totalRequired + " bytes");
                        requiredSize = StringUtils.BytesToString(totalRequired);
                    }
                    catch
                    {
                    }
                }
            }
            return requiredSize;
        }
    }
}
