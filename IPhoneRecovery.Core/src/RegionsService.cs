/*
 * Populates the application's named Composite regions with views and runs a background recovery
 * pass over a fixed list of recovery modules. LoadMainModuleButtonsAndView builds the module list
 * once, fills the center, top, status and button regions, clears each module's view model and
 * captures the UI dispatcher. InitiateRecoveryFromBackup then fills the report and header text
 * from DeviceInfo, starts a one-second countdown timer and starts a BackgroundWorker whose DoWork
 * ends in StartRecovery. Progress, tick and completion handlers update the UI through
 * CurrentDispatcher, so LoadMainModuleButtonsAndView must run on the UI thread and DeviceInfo must
 * be set before a recovery starts.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.CalendarsModule.CalendarsButton;
using IPhoneRecovery.CalendarsModule.CalendarsList;
using IPhoneRecovery.CalendarsModule.Services;
using IPhoneRecovery.CallHistoryModule.CalendarsButton;
using IPhoneRecovery.CallHistoryModule.CalendarsList;
using IPhoneRecovery.CallHistoryModule.Services;
using IPhoneRecovery.ContactsModule.ContactsButton;
using IPhoneRecovery.ContactsModule.ContactsList;
using IPhoneRecovery.DcmiModule.DcmiButton;
using IPhoneRecovery.DcmiModule.DcmiList;
using IPhoneRecovery.DcmiModule.Services;
using IPhoneRecovery.DeviceInfoModule.DeviceInfoButton;
using IPhoneRecovery.DeviceInfoModule.DeviceInfoPanel;
using IPhoneRecovery.DeviceManagement;
using IPhoneRecovery.DeviceManagement.Views;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.InternetHistoryModule.InternetHistoryButton;
using IPhoneRecovery.InternetHistoryModule.InternetHistoryList;
using IPhoneRecovery.InternetHistoryModule.Services;
using IPhoneRecovery.MessagesModule.MessagesButton;
using IPhoneRecovery.MessagesModule.MessagesList;
using IPhoneRecovery.MessagesModule.Services;
using IPhoneRecovery.Models;
using IPhoneRecovery.NotesModule.NotesButton;
using IPhoneRecovery.NotesModule.NotesList;
using IPhoneRecovery.NotesModule.Services;
using IPhoneRecovery.WhatsAppModule.Services;
using IPhoneRecovery.WhatsAppModule.WhatsAppButton;
using IPhoneRecovery.WhatsAppModule.WhatsAppList;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace IPhoneRecovery.Core
{
    /// <summary>
    /// The regions service class handles most of the application logic, including all events.
    /// </summary>
    public class RegionsService : IRegionsService
    {
        private IRegionManager regionManager;

        IServiceLocator serviceLocator;

        IEncryptedBackupMainWindow encryptedBackupMainWindow;

        ILoggerFacade logger;

        /// <summary>
        /// Filled once by InitRecoveryModules; the order of this list is the order in which
        /// StartRecovery runs the modules and reports progress.
        /// </summary>
        List<IRecoveryModule> recoveryModules;

        private IApplicationCore applicationCore;

        /// <summary>
        /// Guards InitRecoveryModules so repeated loads do not append the same services again,
        /// which would make StartRecovery run each module more than once.
        /// </summary>
        private bool modulesInitialized;

        /// <summary>
        /// Backing field for DeviceInfo, kept as a field so StartRecovery can pass it by ref; a
        /// module that assigns its ref parameter replaces the device info every later caller sees.
        /// </summary>
        public IDeviceInfo deviceInfo;

        /// <summary>
        /// Seconds left in the current countdown phase, decremented once per timer tick.
        /// </summary>
        public int CurrentTime;

        /// <summary>
        /// Length of one countdown phase in seconds: 300 is shown as 5 minutes 0 seconds.
        /// </summary>
        public int DefaultTime = 300;

        /// <summary>
        /// A new timer is created by each InitiateRecoveryFromBackup call and stopped in the
        /// worker's completion handler.
        /// </summary>
        public DispatcherTimer timer;

        /// <summary>
        /// Countdown phase number; starts at 1 and is incremented each time CurrentTime has reached
        /// zero, and the phase is shown in the text only from phase 2 on.
        /// </summary>
        public int PhaseCounter = 1;

        public SQLiteTableSignatures SqLiteTableSignatures { get; set; }

        public IDeviceInfo DeviceInfo
        {
            get { return deviceInfo; }
            set { deviceInfo = value; }
        }

        /// <summary>
        /// Replaced on each InitiateRecoveryFromBackup call; StartRecovery reads its cancellation
        /// flag and reports progress through it.
        /// </summary>
        public BackgroundWorker RecoveryBackgroundWorker { get; set; }

        /// <summary>
        /// Set in LoadMainModuleButtonsAndView; every Invoke in this class goes through it, so it
        /// is null until that method has run.
        /// </summary>
        public Dispatcher CurrentDispatcher { get; set; }

        /// <summary>
        /// Passed to each module's RecoverFromIOSBackup; overwritten by every
        /// InitiateRecoveryFromBackup call.
        /// </summary>
        private bool runRecoveryAlgorithms = true;

        public static readonly AutoResetEvent thread1Step = new AutoResetEvent(false);

        public static readonly AutoResetEvent thread2Step = new AutoResetEvent(true);

        /// <summary>
        /// Only stores the dependencies; the module list starts empty and is filled on the first
        /// LoadMainModuleButtonsAndView call.
        /// </summary>
        public RegionsService(IRegionManager regionManager, IServiceLocator serviceLocator, 
            IApplicationCore applicationCore, ILoggerFacade logger, IEncryptedBackupMainWindow encryptedBackupMainWindow)
        {
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.applicationCore = applicationCore;
            this.encryptedBackupMainWindow = encryptedBackupMainWindow;
            this.logger = logger;

            recoveryModules = new List<IRecoveryModule>();
        }

        /// <summary>
        /// Copies the shared table signatures, then resolves eight category services in a fixed
        /// order; with eight modules the 12-per-module progress step in StartRecovery tops out at
        /// 96.
        /// </summary>
        private void InitRecoveryModules()
        {
            SqLiteTableSignatures = AbstractSQLiteRecovery<IRecoveryObject>.SqLiteTableSignatures;
            recoveryModules.Add(serviceLocator.GetInstance<IDcmiService>());
            recoveryModules.Add(serviceLocator.GetInstance<IContactsService>());
            recoveryModules.Add(serviceLocator.GetInstance<IMessagesService>());
            recoveryModules.Add(serviceLocator.GetInstance<ICallHistoryService>());
            recoveryModules.Add(serviceLocator.GetInstance<ICalendarsService>());
            recoveryModules.Add(serviceLocator.GetInstance<INotesService>());
            recoveryModules.Add(serviceLocator.GetInstance<IInternetHistoryService>());
            recoveryModules.Add(serviceLocator.GetInstance<IWhatsAppService>());
        }

        /// <summary>
        /// Each view is added under a name only when the region has no view by that name, so
        /// calling this again reuses the existing views instead of adding duplicates.
        /// </summary>
        public void InitiateMainCenterContentRegion()
        {
            var modulesViewShellRegion = regionManager.Regions["MainCenterContentRegion"];
            var modulesViewShellView = (IModulesViewShell)serviceLocator.GetInstance(typeof(IModulesViewShell));

            if (modulesViewShellRegion.GetView(@"ModulesViewShellView") == null)
                modulesViewShellRegion.Add(modulesViewShellView, @"ModulesViewShellView");
            modulesViewShellRegion.Activate(modulesViewShellView);

            var topMainPanelRegion = regionManager.Regions["TopContentRegion"];
            var topMainPanelControlView = ServiceLocator.Current.GetInstance<ITopMainPanelControlViewModel>().View;
            if (topMainPanelRegion.GetView(typeof(ITopMainPanelControlView).ToString()) == null)
                topMainPanelRegion.Add(topMainPanelControlView, typeof(ITopMainPanelControlView).ToString());
            topMainPanelRegion.Activate(topMainPanelControlView);

            var actionStatusePanelRegion = regionManager.Regions["ActionStatusPanelRegion"];

            // Both status panels are registered here but only the loading panel is activated; the
            // completion handler later activates the loaded panel.
            var loadedDataPanelControlView = ServiceLocator.Current.GetInstance<ILoadedDataPanelControlViewModel>().View;
            if (actionStatusePanelRegion.GetView(typeof(ILoadedDataPanelControlView).ToString()) == null)
                actionStatusePanelRegion.Add(loadedDataPanelControlView, typeof(ILoadedDataPanelControlView).ToString());

            var loadingDataPanelControlView = ServiceLocator.Current.GetInstance<ILoadingDataPanelControlViewModel>().View;
            if (actionStatusePanelRegion.GetView(typeof(ILoadingDataPanelControlView).ToString()) == null)
                actionStatusePanelRegion.Add(loadingDataPanelControlView, typeof(ILoadingDataPanelControlView).ToString());

            actionStatusePanelRegion.Activate(loadingDataPanelControlView);
        }

        public void LoadMainModuleButtonsAndView()
        {
            // Builds the module list on the first call only; the view setup below runs on every
            // call.
            if (!modulesInitialized) { modulesInitialized = true; InitRecoveryModules(); }

            InitiateMainCenterContentRegion();
            var buttonsListBoxRegion = regionManager.Regions["ButtonsListBoxRegion"];

            // Each category repeats the same steps: add the button view under its interface type
            // name if absent, activate it, resolve the matching list view model without keeping
            // the reference, and disable the button's scanning-data state.
            var photosButtonView = ServiceLocator.Current.GetInstance<IPhotosButtonViewModel>().View;
            if (buttonsListBoxRegion.GetView(typeof(IPhotosButtonView).ToString()) == null)
                buttonsListBoxRegion.Add(photosButtonView, typeof(IPhotosButtonView).ToString());
            buttonsListBoxRegion.Activate(photosButtonView);
            ServiceLocator.Current.GetInstance<IPhotosListViewModel>();
            // Only the photos button receives ActivateView in this method.
            photosButtonView.ActivateView();
            ((IButtonView)photosButtonView).DisableButtonScanningData();

            var videosButtonView = ServiceLocator.Current.GetInstance<IVideosButtonViewModel>().View;
            if (buttonsListBoxRegion.GetView(typeof(IVideosButtonView).ToString()) == null)
                buttonsListBoxRegion.Add(videosButtonView, typeof(IVideosButtonView).ToString());
            buttonsListBoxRegion.Activate(videosButtonView);
            ServiceLocator.Current.GetInstance<IVideosListViewModel>();
            ((IButtonView)videosButtonView).DisableButtonScanningData();

            var messagesButtonView = ServiceLocator.Current.GetInstance<IMessagesButtonViewModel>().View;
            if (buttonsListBoxRegion.GetView(typeof(IMessagesButtonView).ToString()) == null)
                buttonsListBoxRegion.Add(messagesButtonView, typeof(IMessagesButtonView).ToString());
            buttonsListBoxRegion.Activate(messagesButtonView);
            ServiceLocator.Current.GetInstance<IMessagesListViewModel>();
            ((IButtonView)messagesButtonView).DisableButtonScanningData();

            var calendarsButtonView = ServiceLocator.Current.GetInstance<ICalendarsButtonViewModel>().View;
            if (buttonsListBoxRegion.GetView(typeof(ICalendarsButtonView).ToString()) == null)
                buttonsListBoxRegion.Add(calendarsButtonView, typeof(ICalendarsButtonView).ToString());
            buttonsListBoxRegion.Activate(calendarsButtonView);
            ServiceLocator.Current.GetInstance<ICalendarsListViewModel>();
            ((IButtonView)calendarsButtonView).DisableButtonScanningData();

            var notesButtonView = ServiceLocator.Current.GetInstance<INotesButtonViewModel>().View;
            if (buttonsListBoxRegion.GetView(typeof(INotesButtonView).ToString()) == null)
                buttonsListBoxRegion.Add(notesButtonView, typeof(INotesButtonView).ToString());
            buttonsListBoxRegion.Activate(notesButtonView);
            ServiceLocator.Current.GetInstance<INotesListViewModel>();
            ((IButtonView)notesButtonView).DisableButtonScanningData();

            var callHistoryButtonView = ServiceLocator.Current.GetInstance<ICallHistoryButtonViewModel>().View;
            if (buttonsListBoxRegion.GetView(typeof(ICallHistoryButtonView).ToString()) == null)
                buttonsListBoxRegion.Add(callHistoryButtonView, typeof(ICallHistoryButtonView).ToString());
            buttonsListBoxRegion.Activate(callHistoryButtonView);
            ServiceLocator.Current.GetInstance<ICallHistoryListViewModel>();
            ((IButtonView)callHistoryButtonView).DisableButtonScanningData();

            var contactsButtonView = ServiceLocator.Current.GetInstance<IContactsButtonViewModel>().View;
            if (buttonsListBoxRegion.GetView(typeof(IContactsButtonView).ToString()) == null)
                buttonsListBoxRegion.Add(contactsButtonView, typeof(IContactsButtonView).ToString());
            buttonsListBoxRegion.Activate(contactsButtonView);
            ServiceLocator.Current.GetInstance<IContactsListViewModel>();
            ((IButtonView)contactsButtonView).DisableButtonScanningData();

            var internetHistoryButtonView = ServiceLocator.Current.GetInstance<IInternetHistoryButtonViewModel>().View;
            if (buttonsListBoxRegion.GetView(typeof(IInternetHistoryButtonView).ToString()) == null)
                buttonsListBoxRegion.Add(internetHistoryButtonView, typeof(IInternetHistoryButtonView).ToString());
            buttonsListBoxRegion.Activate(internetHistoryButtonView);
            ServiceLocator.Current.GetInstance<IInternetHistoryListViewModel>();
            ((IButtonView)internetHistoryButtonView).DisableButtonScanningData();

            // The device info button shows its panel, which sits in ModulesViewShellRegion beside
            // the list views.
            var deviceInfoButtonView = ServiceLocator.Current.GetInstance<IDeviceInfoButtonViewModel>().View;
            if (buttonsListBoxRegion.GetView(typeof(IDeviceInfoButtonView).ToString()) == null)
                buttonsListBoxRegion.Add(deviceInfoButtonView, typeof(IDeviceInfoButtonView).ToString());
            buttonsListBoxRegion.Activate(deviceInfoButtonView);
            // The device info panel is only added here, not activated; unlike the other
            // categories, its button does not get DisableButtonScanningData.
            var modulesViewShellRegion = regionManager.Regions["ModulesViewShellRegion"];
            if (modulesViewShellRegion.GetView(typeof(IDeviceInfoView).ToString()) == null)
                modulesViewShellRegion.Add(ServiceLocator.Current.GetInstance<IDeviceInfoViewModel>().View, typeof(IDeviceInfoView).ToString());

            var whatsAppButtonView = ServiceLocator.Current.GetInstance<IWhatsAppButtonViewModel>().View;
            if (buttonsListBoxRegion.GetView(typeof(IWhatsAppButtonView).ToString()) == null)
                buttonsListBoxRegion.Add(whatsAppButtonView, typeof(IWhatsAppButtonView).ToString());
            buttonsListBoxRegion.Activate(whatsAppButtonView);
            ServiceLocator.Current.GetInstance<IWhatsAppListViewModel>();
            ((IButtonView)whatsAppButtonView).DisableButtonScanningData();

            // Runs on every call, so a reload resets each module's view model; a failure is logged
            // and the remaining modules are still cleared.
            foreach (var recoveryModule in recoveryModules)
                try
                {
                    recoveryModule.ClearViewModel();
                }
                catch(Exception ex) { logger.Log(ex.ToString(), Category.Exception, Priority.High); }

            // Dispatcher.CurrentDispatcher returns the dispatcher of the calling thread, so this
            // must be called on the UI thread for the later Invoke calls to reach the UI.
            CurrentDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// DeviceInfo must be set before this call because its DisplayName is read at once; the
        /// worker started at the end does the actual recovery.
        /// </summary>
        public void InitiateRecoveryFromBackup(bool runRecoveryAlgorithms)
        {
            this.runRecoveryAlgorithms = runRecoveryAlgorithms;

            var scanReportDialogWindowViewModel = ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();
            // Drops report entries left from an earlier scan before the modules add new ones.
            scanReportDialogWindowViewModel.ReportInfos.Clear();
            scanReportDialogWindowViewModel.ScanReportTitleMessage = "Scan report - " + deviceInfo.DisplayName;

            var shellPresenter = ServiceLocator.Current.GetInstance<IShellPresenter>();
            shellPresenter.SelectedDeviceOrBackupNameHeaderTitleText = deviceInfo.DisplayName;
            ServiceLocator.Current.GetInstance<IDeviceInfoViewModel>().DeviceInfo = deviceInfo;

            var searchRegion = regionManager.Regions["SearchRegion"];
            var searchTextBoxControlView = ServiceLocator.Current.GetInstance<ISearchTextBoxControlView>();
            if (searchRegion.GetView(typeof(ISearchTextBoxControlView).ToString()) == null)
                searchRegion.Add(searchTextBoxControlView, typeof(ISearchTextBoxControlView).ToString());
            searchRegion.Activate(searchTextBoxControlView);

            // Resets the countdown to phase 1 with 300 seconds, shown as 5 minutes 0 seconds.
            PhaseCounter = 1;
            CurrentTime = DefaultTime;
            // DispatcherTimer raises Tick on the dispatcher of the thread that creates it, here
            // the calling UI thread.
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += Timer_Tick;
            timer.Start();

            // The worker supports cancellation, which StartRecovery checks between modules, and
            // progress reports, which feed the loading panel.
            RecoveryBackgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            RecoveryBackgroundWorker.DoWork += FullRecoverFromIOSBackup_DoWork;
            RecoveryBackgroundWorker.RunWorkerCompleted += FullRecoverFromIOSBackup_DoComplete;
            RecoveryBackgroundWorker.ProgressChanged += FullRecoverFromIOSBackup_ProgressChanged;
            RecoveryBackgroundWorker.RunWorkerAsync();
        }

        void FullRecoverFromIOSBackup_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Invoke runs the update synchronously on CurrentDispatcher's thread, so the
            // percentage reaches the bound view model whatever thread raised the event.
            CurrentDispatcher.Invoke((Action)(() =>
            {
                var loadingDataPanelControlViewModel = ServiceLocator.Current.GetInstance<ILoadingDataPanelControlViewModel>();
                loadingDataPanelControlViewModel.Percentage = e.ProgressPercentage;
            }));
        }

        /// <summary>
        /// An exception from DoWork arrives here as e.Error and is only logged; the UI still
        /// switches to the loaded panel and shows the report. Code outside the Invoke runs on the
        /// event's thread, which for BackgroundWorker is the context RunWorkerAsync was called
        /// from.
        /// </summary>
        private void FullRecoverFromIOSBackup_DoComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                logger.Log(e.Error.ToString(), Category.Exception, Priority.High);

            CurrentDispatcher.Invoke((Action)(() =>
            {
                timer.Stop();
            }));

            var actionStatusePanelRegion = regionManager.Regions["ActionStatusPanelRegion"];
            var loadedDataPanelControlView = ServiceLocator.Current.GetInstance<ILoadedDataPanelControlViewModel>().View;
            if (actionStatusePanelRegion.GetView(typeof(ILoadedDataPanelControlView).ToString()) == null)
                actionStatusePanelRegion.Add(loadedDataPanelControlView, typeof(ILoadedDataPanelControlView).ToString());
            actionStatusePanelRegion.Activate(loadedDataPanelControlView);

            var shellView = ServiceLocator.Current.GetInstance<IShellPresenter>().View;
            shellView.ShowScanReportButton();

            var scanReportDialogWindowViewModel = ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();
            // Replaces the collection with a sorted copy, e.g. entries with OrderIndex 3, 1, 2
            // become 1, 2, 3; OrderBy keeps the insertion order of equal indexes.
            scanReportDialogWindowViewModel.ReportInfos = new System.Collections.ObjectModel.ObservableCollection<Models.ReportInfo.ReportInfo>(scanReportDialogWindowViewModel.ReportInfos.OrderBy(r => r.OrderIndex).ToList());
            var scanReportDialogWindowView = ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>().View;
            // ShowDialog blocks this handler until the report window is closed.
            scanReportDialogWindowView.ShowDialog();
        }

        /// <summary>
        /// Runs on a worker thread; encrypted backups are first extracted to a temporary directory
        /// so the modules can read the files.
        /// </summary>
        private void FullRecoverFromIOSBackup_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            var backupLoader = ServiceLocator.Current.GetInstance<IIOSBackupLoaderService>();

            if(DeviceInfo.IOSBackup.IsEncrypted)
                backupLoader.ExtractIOSBackupFilesToTempDir(DeviceInfo, true);

            RecoverFromIOSBackup(new[] { default(RecoveryGroup), RecoveryGroup.iPhone }, ref worker);
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            // Example: at 125 seconds a tick makes it 124 and shows "2 minutes 4 seconds". A tick
            // at 1 shows "0 minutes 0 seconds"; the next tick at 0 updates no text, resets to 300
            // and moves to the next phase.
            if (CurrentTime > 0)
            {
                CurrentTime -= 1;

                var loadingDataPanelControlViewModel = ServiceLocator.Current.GetInstance<ILoadingDataPanelControlViewModel>();
                // Tick already runs on the dispatcher thread, so this Invoke runs the text update
                // inline.
                CurrentDispatcher.Invoke((Action)(() =>
                {
                    if (PhaseCounter > 1)
                        loadingDataPanelControlViewModel.Remains = string.Format("Remaining time: {0} minutes {1} seconds - phase {2}", 
                            CurrentTime / 60, CurrentTime % 60, PhaseCounter);
                    else
                        loadingDataPanelControlViewModel.Remains = string.Format("Remaining time: {0} minutes {1} seconds", CurrentTime / 60, CurrentTime % 60);
                }));
            }
            else
            {
                CurrentTime = DefaultTime;
                PhaseCounter++;
            }
        }

        /// <summary>
        /// Runs on the worker thread and hands straight over to StartRecovery.
        /// </summary>
        void RecoverFromIOSBackup(RecoveryGroup[] recoveryGroups, ref BackgroundWorker worker)
        {
            StartRecovery();
        }

        public void StartRecovery()
        {
            // Invoke at ContextIdle blocks until the dispatcher has processed its pending
            // higher-priority work, such as layout and rendering, so queued UI updates are handled
            // before recovery begins.
            CurrentDispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);

            int percentage = 0;
            // Copied into a local because a property cannot be passed by ref.
            var currentRecoveryBackgroundWorker = RecoveryBackgroundWorker;
            RecoveryBackgroundWorker.ReportProgress(percentage);

            // Each module is isolated: an exception is logged and the loop moves on to the next
            // category. A stop request (CancelAsync) ends the loop before the next module.
            foreach (var module in recoveryModules.TakeWhile(m => !RecoveryBackgroundWorker.CancellationPending))
                try
                {
                    // Each module gets the device info and worker by ref along with the algorithm
                    // flag.
                    module.RecoverFromIOSBackup(ref deviceInfo, ref currentRecoveryBackgroundWorker, runRecoveryAlgorithms);
                    // Only a module that returns normally adds its 12, so after three successful
                    // modules progress is 36, and a failing module leaves the value unchanged for
                    // that step.
                    percentage += 12;
                    RecoveryBackgroundWorker.ReportProgress(percentage);
                }
                catch (Exception ex) { logger.Log(ex.ToString(), Category.Exception, Priority.High); }
        }

        /// <summary>
        /// Rebuilds the views and rescans the current DeviceInfo with recovery algorithms turned
        /// off; DeviceInfo must already be set.
        /// </summary>
        public void RescanDataAfterActivation()
        {
            LoadMainModuleButtonsAndView();
            InitiateRecoveryFromBackup(false);
        }

        /// <summary>
        /// Can be called from any thread; the percentage is written on CurrentDispatcher's thread.
        /// </summary>
        public void BackupDevice_ProgressChanged(int percentage)
        {
            CurrentDispatcher.Invoke((Action)(() =>
            {
                var analysingDeviceControlViewModel = ServiceLocator.Current.GetInstance<IAnalysingDeviceControlViewModel>();
                analysingDeviceControlViewModel.Percentage = percentage;
            }));
        }

        /// <summary>
        /// Shows the license window modally, owned by the shell window, on its upgrade page.
        /// </summary>
        public bool OpenUpgradeDialogWindow()
        {
            var licenseManagementWindow = ServiceLocator.Current.GetInstance<IDeviceLicenceManagementMainWindow>();
            licenseManagementWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.UpgradeState);
            ((Window)licenseManagementWindow).Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            licenseManagementWindow.ShowDialog();

            var upgradeLicenseView = ServiceLocator.Current.GetInstance<IUpgradeLicenseView>();
            // Returns true only when the view's LastAction equals "ContinueWithFamily" exactly,
            // compared case-sensitively; any other value, including null, gives false.
            if (upgradeLicenseView.LastAction == "ContinueWithFamily")
                return true;

            return false;
        }
    }
}
