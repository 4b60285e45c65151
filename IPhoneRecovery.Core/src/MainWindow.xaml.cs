/*
 * Hosts the application's shell window: it puts the top button panel in place, checks the licence
 * state and either shows the modal licence window or shows itself with the menu set for that mode.
 * Menu clicks, the caption close button and other modules all reach OpenDialogWindow through the
 * same aggregated OpenDialogWindowEvent, which opens dialogs, links or the licence window, or
 * shuts down. ShowView must run first: it calls Load, and Load either leads to OnUpdateLicenseMode
 * directly or leaves the licence window to raise it later through its OnUpdateLicenseMode event.
 * On closing, the window stops the iTunes watcher and device search, kills processes that other
 * modules registered, and shuts the application down.
 */
#pragma warning disable 1591

namespace IPhoneRecovery.Core
{
    using IPhoneRecovery.ApplicationSettings.Common;
    using IPhoneRecovery.ApplicationSettings.Licence;
    using IPhoneRecovery.Core.Views;
    using IPhoneRecovery.DeviceManagement;
    using IPhoneRecovery.DeviceManagement.Views;
    using IPhoneRecovery.Infrastructure;
    using IPhoneRecovery.Infrastructure.Events;
    using IPhoneRecovery.Infrastructure.Services;
    using IPhoneRecovery.Infrastructure.Updates;
    using IPhoneRecovery.Infrastructure.ViewModels;
    using IPhoneRecovery.Infrastructure.Views;
    using IPhoneRecovery.Util;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Logging;
    using Microsoft.Practices.Composite.Presentation.Events;
    using Microsoft.Practices.Composite.Regions;
    using Microsoft.Practices.ServiceLocation;
    using MixModes.Synergy.VisualFramework.Windows;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using System.Windows.Resources;
    using System.Windows.Threading;

    public partial class MainWindow : CustomWindow, IShellView
    {
        /// <summary>
        /// Only read in OnWindowClosing, which cancels it if it is busy; the null check there
        /// covers the case where it was never assigned.
        /// </summary>
        private BackgroundWorker checkForUpdatesBackgroundWorker;

        private IChangeSkinManager changeSkinManager;

        private ILoggerFacade logger;

        private IRegionManager regionManager;

        private IDeviceManager deviceManager;

        /// <summary>
        /// Cast to Window wherever an Owner is set, so the injected implementation must derive from
        /// Window or those casts throw InvalidCastException.
        /// </summary>
        private IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow;

        private IEventAggregator eventAggregator;

        private IApplicationSettings applicationSettings;

        private IApplicationCore applicationCore;

        private ISoftwareUpdateService softwareUpdateService;

        private IServiceLocator serviceLocator;

        private IApplicationConfigurationLoader applicationConfigurationLoader;

        private IConnectedDeviceProvider connectedDeviceProvider;

        private AboutDialogWindow aboutDialogWindow;

        private ShareDialogWindow shareDialogWindow;

        private FeedbackDialogWindow feedbackDialogWindow;

        private IDiscountDialogWindow discountDialogWindow;

        private IRateExportExperienceWindow rateExportExperienceWindow;

        /// <summary>
        /// True from the constructor until OnUpdateLicenseMode hides an open licence window; after
        /// that, ApplicationShutdownFromDialogWindowEvent no longer shuts the application down.
        /// </summary>
        public bool CanBeShutdownFromDialogWindow { get; set; }

        /// <summary>
        /// One-time guard read and set in OnUpdateLicenseMode, so region creation and the startup
        /// update check happen once, however often the licence mode changes.
        /// </summary>
        public bool IsShellViewsAndRegionsCreated { get; set; }

        /// <summary>
        /// Filled from the background-thread handler AddProcessToKillOnShutdown and walked in
        /// OnWindowClosing, where each process still running is killed.
        /// </summary>
        public List<Process> ProcessesToKillOnShutdown = new List<Process>();

        /// <summary>
        /// Stores the injected services, then builds the About, Share and Feedback dialogs once and
        /// keeps them hidden so later requests reuse the same instances; the discount window is
        /// injected instead and is also hidden. OpenDialogWindowEvent and
        /// ApplicationShutdownFromDialogWindowEvent use Prism's default publisher-thread delivery,
        /// so OpenDialogWindow runs on whichever thread publishes it. AddProcessToKillOnShutdown is
        /// subscribed with ThreadOption.BackgroundThread and therefore runs off the UI thread.
        /// </summary>
        public MainWindow(IConnectedDeviceProvider connectedDeviceProvider, IDeviceManager deviceManager, IEventAggregator eventAggregator, IApplicationSettings applicationSettings, IApplicationCore applicationCore, IServiceLocator serviceLocator, ISoftwareUpdateService softwareUpdateService, IApplicationConfigurationLoader applicationConfigurationLoader, IChangeSkinManager changeSkinManager, ILoggerFacade logger, IRegionManager regionManager, IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow, IDiscountDialogWindow discountDialogWindow, IRateExportExperienceWindow rateExportExperienceWindow)
        {
            this.connectedDeviceProvider = connectedDeviceProvider;

            this.applicationSettings = applicationSettings;

            this.eventAggregator = eventAggregator;
            this.deviceManager = deviceManager;
            this.applicationCore = applicationCore;
            this.serviceLocator = serviceLocator;
            this.softwareUpdateService = softwareUpdateService;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.changeSkinManager = changeSkinManager;
            this.logger = logger;
            this.regionManager = regionManager;
            this.deviceLicenceManagementMainWindow = deviceLicenceManagementMainWindow;
            this.rateExportExperienceWindow = rateExportExperienceWindow;
            InitializeComponent();
            this.Closing += this.OnWindowClosing;
            CanBeShutdownFromDialogWindow = true;
            this.aboutDialogWindow = new AboutDialogWindow();
            this.aboutDialogWindow.Hide();
            this.shareDialogWindow = new ShareDialogWindow();
            this.shareDialogWindow.Hide();
            this.feedbackDialogWindow = new FeedbackDialogWindow();
            this.feedbackDialogWindow.Hide();
            this.discountDialogWindow = discountDialogWindow;
            this.discountDialogWindow.Hide();
            eventAggregator.GetEvent<ApplicationShutdownFromDialogWindowEvent>().Subscribe(this.ApplicationShutdownFromDialogWindow);
            eventAggregator.GetEvent<OpenDialogWindowEvent>().Subscribe(this.OpenDialogWindow);
            eventAggregator.GetEvent<AddProcessToKillOnShutdownEvent>().Subscribe(this.AddProcessToKillOnShutdown, ThreadOption.BackgroundThread);
            // Registered for KeyUp, not KeyDown, so the handler fires when NumPad9 is released.
            this.AddHandler(Keyboard.KeyUpEvent, new KeyEventHandler(this.HandleKeyDownEvent));

            LanguagesManager.SetLanguageDictionary(this.Resources);

            Uri iconUri = new Uri("pack://application:,,,/SmartphoneRecoveryProIcon.ico", UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(iconUri);
        }

        /// <summary>
        /// Shows the loaded application configuration only for the chord LeftCtrl + C + NumPad9: C
        /// and LeftCtrl must still be held while NumPad9 is released. Any other key release is
        /// ignored.
        /// </summary>
        private void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.NumPad9 && Keyboard.IsKeyDown(Key.C) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                ApplicationConfiguration config = applicationConfigurationLoader.getApplicationConfiguration();
                MessageBox.Show(config.convertToString(), this.applicationSettings.AppProductType.ToString() + " [ " + this.applicationSettings.AppBuildType.ToString() + " ] Application configuration (LCTRL + C + 9)");
            }
        }

        /// <summary>
        /// Same value as IsVisible; false while the window is hidden, for example while only the
        /// licence window is shown at startup.
        /// </summary>
        public bool IsMainWindowVisible()
        {
            if (this.IsVisible)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Entry point for showing the shell. It resolves the button panel view model, adds its
        /// View to the "TopContentRegion" region under the interface type's full name as the view
        /// name, and activates it. It then calls Load, which decides between the licence window and
        /// the main window.
        /// </summary>
        public void ShowView()
        {
            IRecoveryFromButtonsPanelControlView recoveryFromButtonsPanelControl = ServiceLocator.Current.GetInstance<IRecoveryFromButtonsPanelControlViewModel>().View;
            IRegion topRegion = this.regionManager.Regions["TopContentRegion"];
            topRegion.Add(recoveryFromButtonsPanelControl, typeof(IRecoveryFromButtonsPanelControlView).ToString());
            topRegion.Activate(recoveryFromButtonsPanelControl);

            this.Load();
        }

        /// <summary>
        /// Backed by DataContext; the getter yields null when DataContext is not an
        /// IShellPresenter, and OnUpdateLicenseMode calls through it, so it must be set before a
        /// licence mode is applied.
        /// </summary>
        public IShellPresenter ViewModel
        {
            get
            {
                return this.DataContext as IShellPresenter;
            }

            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// Uses the version of the assembly that contains this class, not of the entry executable,
        /// and only overwrites the stored version when one is found.
        /// </summary>
        public void UpdateApplicationVersionLabel()
        {
            System.Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (appVersion != null)
            {
                applicationSettings.Version = appVersion;
            }
        }

        /// <summary>
        /// Ignored once CanBeShutdownFromDialogWindow has been cleared, so after the main window is
        /// shown, a dialog can no longer end the application this way.
        /// </summary>
        private void ApplicationShutdownFromDialogWindow(ApplicationShutdownFromDialogWindowEvent e)
        {
            if (CanBeShutdownFromDialogWindow)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Runs on a background thread; null processes are dropped so OnWindowClosing never sees a
        /// null entry.
        /// </summary>
        private void AddProcessToKillOnShutdown(AddProcessToKillOnShutdownEvent e)
        {
            if (e.Process != null)
            {
                ProcessesToKillOnShutdown.Add(e.Process);
            }
        }

        /// <summary>
        /// Dispatches on the exact, case-sensitive dialog name; an unknown name does nothing.
        /// "Close" does not always shut down. The discount dialog is shown instead only when the
        /// configuration enables it, the licence is WithoutLicenseFree, analytics records that Buy
        /// now was pressed and the scan report has data. For example, a free user who pressed Buy
        /// now and has scanned data sees the discount dialog, and the application stays open.
        /// </summary>
        private void OpenDialogWindow(OpenDialogWindowEvent e)
        {
            if (e.Name.Equals("Close"))
            {
                IAnalyticsApi analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                analyticsApi.PublishMessageEvent("Close - Pressed");

                if (this.applicationConfigurationLoader.getApplicationConfiguration().DisplayDiscount && this.applicationSettings.LicenseMode.Equals(LicenseMode.WithoutLicenseFree) && analyticsApi.BuyNowPressed)
                {
                    IScanReportDialogWindowViewModel reportWindow = ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();
                    if (reportWindow.HasSomeData())
                    {

                        discountDialogWindow.ShowDialog();
                    }
                    else
                    {
                        Application.Current.Shutdown();
                    }

                }
                else
                {
                    Application.Current.Shutdown();
                }
            }
            else if (e.Name.Equals("About"))
            {
                this.aboutDialogWindow.ShowDialog();
            }
            else if (e.Name.Equals("ScanReport"))
            {
                ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>().View.ShowDialog();
            }
            else if (e.Name.Equals("Share"))
            {
                this.shareDialogWindow.ShowDialog();
            }
            else if (e.Name.Equals("Feedback"))
            {   
                IAnalyticsApi analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                analyticsApi.PublishMessageEvent("Feedback - Pressed");
                this.feedbackDialogWindow.ShowDialog();
            }
            else if (e.Name.Equals("Help"))
            {
                try
                {
                    // BeginInvoke queues the link opening and returns at once, so this try block
                    // only covers the queuing; the link runs later on the dispatcher.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().SupportUrl);
                    }));
                }
                catch (Exception exc)
                {
                    this.logger.Log(exc.ToString(), Category.Exception, Priority.High);
                }
            }
            else if (e.Name.Equals("Purchase"))
            {
                try
                {
                    IAnalyticsApi analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                    analyticsApi.PublishButtonEvent("Buy now - family");

                    // The licence mode is read when the queued action runs, not when Purchase was
                    // chosen. Free users get the family buy link; every other mode gets the
                    // discounted enterprise link.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LicenseMode mode = applicationSettings.LicenseMode;
                        if (mode.Equals(LicenseMode.WithoutLicenseFree))
                        {
                            HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl);
                        }
                        else
                        {
                            HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl);
                        }
                    }));

                    // Opens the licence window modally right after queuing the link; ShowDialog
                    // runs a nested dispatcher loop, so the queued link still opens while that
                    // window is up.
                    this.ActivateOrUpgrade();
                }
                catch (Exception exc)
                {
                    logger.Log(exc.ToString(), Category.Exception, Priority.High);
                }
            }
            else if (e.Name.Equals("ActivateUpgrade"))
            {
                this.ActivateOrUpgrade();
            }
            else if (e.Name.Equals("UserGuide"))
            {
                OpenUserGuide();
            }
        }

        /// <summary>
        /// Shows the licence window modally on a page chosen by the licence mode.
        /// WithoutLicenseFree hides the free-trial button and shows licence details only; any other
        /// mode adds the purchase page. Owner is set to this window before ShowDialog in both
        /// branches.
        /// </summary>
        public void ActivateOrUpgrade()
        {
            LicenseMode mode = this.applicationSettings.LicenseMode;
            if (mode.Equals(LicenseMode.WithoutLicenseFree))
            {
                ITrialLicenseView trialLicenseView = ServiceLocator.Current.GetInstance<ITrialLicenseView>();
                trialLicenseView.HideFreeTrialButton();

                deviceLicenceManagementMainWindow.ShowPageAccordingToState(IPhoneRecovery.DeviceManagement.DeviceLicenceManagementMainWindow.GuiOperationState.LicenseDetails);
                ((Window)deviceLicenceManagementMainWindow).Owner = this;
                deviceLicenceManagementMainWindow.ShowDialog();
            }
            else
            {
                deviceLicenceManagementMainWindow.ShowPageAccordingToState(IPhoneRecovery.DeviceManagement.DeviceLicenceManagementMainWindow.GuiOperationState.LicenseDetailsAndPurchasePage);
                ((Window)deviceLicenceManagementMainWindow).Owner = this;
                deviceLicenceManagementMainWindow.ShowDialog();
            }
        }

        /// <summary>
        /// The menu items and buttons carry in Tag the dialog name that OpenDialogWindow handles.
        /// </summary>
        private void OpenDialogWindow_Click(object sender, RoutedEventArgs e)
        {
            // Tag must hold a string, or the cast throws; the published name then goes through
            // OpenDialogWindow like any other request.
            this.eventAggregator.GetEvent<OpenDialogWindowEvent>().Publish(new OpenDialogWindowEvent { Name = (string)((FrameworkElement)sender).Tag });
        }

        /// <summary>
        /// The user's close (caption button, Alt+F4: WM_SYSCOMMAND SC_CLOSE) goes through "Close",
        /// which shuts the program down or offers the discount and keeps it open.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook can only be added here because the window handle exists only from
            // OnSourceInitialized on. The low four bits of a WM_SYSCOMMAND wParam are reserved by
            // Windows, so they are masked off before comparing the command.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook((IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
            {
                if (msg == 0x0112 && ((int)wParam & 0xFFF0) == 0xF060)
                {
                    // Marking the message handled stops default processing, so Windows never
                    // starts closing the window and the Closing event is not raised by this path.
                    handled = true;
                    this.eventAggregator.GetEvent<OpenDialogWindowEvent>().Publish(new OpenDialogWindowEvent { Name = "Close" });
                }
                return IntPtr.Zero;
            });
        }

        /// <summary>
        /// Runs whenever the window actually closes; it never sets e.Cancel, so closing always goes
        /// on to a full application shutdown.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            this.applicationCore.StopITunesProcessWatcher();

            // Each kill has its own try/catch, so a process that cannot be queried or killed is
            // logged and the rest are still handled.
            foreach (Process p in ProcessesToKillOnShutdown)
            {
                try
                {
                    if (!p.HasExited)
                    {
                        this.logger.Log("Killing process " + p.ToString(), Category.Debug, Priority.Medium);
                        p.Kill();
                    }
                }
                catch (Exception exc)
                {
                    this.logger.Log(exc.ToString(), Category.Exception, Priority.Medium);
                }
            }

            // Cancelling the update worker and stopping the device search share one try block, so
            // if the cancel throws, the device search is not stopped; either failure is only
            // logged.
            try
            {
                if (this.checkForUpdatesBackgroundWorker != null && this.checkForUpdatesBackgroundWorker.IsBusy)
                {
                    this.checkForUpdatesBackgroundWorker.CancelAsync();
                }

                this.connectedDeviceProvider.StopSearchingForConnectedDevice();
            }
            catch (Exception exc)
            {
                this.logger.Log(exc.ToString(), Category.Exception, Priority.Medium);
            }

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Reads the stored licence mode and subscribes to the licence window's mode updates, so
        /// later activations also reach OnUpdateLicenseMode. For each of the three known build
        /// types, the licence window gets that build type and its main page. A free licence then
        /// shows that window modally; any other mode goes straight to OnUpdateLicenseMode. A build
        /// type outside these three leaves both windows unshown.
        /// </summary>
        private void Load()
        {
            this.applicationSettings.LicenseMode = this.deviceLicenceManagementMainWindow.GetLicenseMode();
            this.deviceLicenceManagementMainWindow.OnUpdateLicenseMode += this.OnUpdateLicenseMode;

            IAnalyticsApi analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
            analyticsApi.PublishSoftwareBuildInfoEvent();

            if (this.applicationSettings.AppBuildType == AppBuildType.WithoutSync || this.applicationSettings.AppBuildType == AppBuildType.WithoutSyncAndNewVersion)
            {

                this.deviceLicenceManagementMainWindow.AppBuildType = this.applicationSettings.AppBuildType;
                this.deviceLicenceManagementMainWindow.LoadMainPage();

                if (this.applicationSettings.LicenseMode == LicenseMode.WithoutLicenseFree)
                {

                    // WPF refuses an Owner that has not been shown yet, so the owner is only set
                    // once the main window is visible; at first start the licence window opens
                    // without an owner.
                    if (this.IsVisible)
                    {
                        ((Window)this.deviceLicenceManagementMainWindow).Owner = this;
                    }

                    this.deviceLicenceManagementMainWindow.ShowDialog();
                }
                else
                {
                    this.OnUpdateLicenseMode(this.applicationSettings.LicenseMode);
                }
            }
            else if (this.applicationSettings.AppBuildType == AppBuildType.WithSync)
            {
                this.deviceLicenceManagementMainWindow.AppBuildType = AppBuildType.WithSync;
                this.deviceLicenceManagementMainWindow.LoadMainPage();

                if (this.applicationSettings.LicenseMode == LicenseMode.WithoutLicenseFree)
                {
                    this.deviceLicenceManagementMainWindow.LoadMainPage();

                    if (this.IsVisible)
                    {
                        ((Window)this.deviceLicenceManagementMainWindow).Owner = this;
                    }

                    this.deviceLicenceManagementMainWindow.ShowDialog();
                }
                else
                {
                    this.OnUpdateLicenseMode(this.applicationSettings.LicenseMode);
                }
            }
            else if (this.applicationSettings.AppBuildType == AppBuildType.WithSyncAndNewVersion)
            {
                this.deviceLicenceManagementMainWindow.AppBuildType = AppBuildType.WithSyncAndNewVersion;
                this.deviceLicenceManagementMainWindow.LoadMainPage();

                if (this.applicationSettings.LicenseMode == LicenseMode.WithoutLicenseFree)
                {
                    this.deviceLicenceManagementMainWindow.LoadMainPage();

                    if (this.IsVisible)
                    {
                        ((Window)this.deviceLicenceManagementMainWindow).Owner = this;
                    }

                    this.deviceLicenceManagementMainWindow.ShowDialog();
                }
                else
                {
                    this.OnUpdateLicenseMode(this.applicationSettings.LicenseMode);
                }
            }
        }

        private void CreateShellViewsAndRegions()
        {
        }

        /// <summary>
        /// With an empty name, true if any open window is of type T; otherwise the window's Name
        /// must match exactly. For example, IsWindowOpen&lt;DeviceLicenceManagementMainWindow&gt;()
        /// is true while the licence window is open, even if it is hidden.
        /// </summary>
        public static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            return string.IsNullOrEmpty(name)
               ? Application.Current.Windows.OfType<T>().Any()
               : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
        }

        /// <summary>
        /// Rewrites the Label inside each main menu header from the second merged resource
        /// dictionary, so reordering the merged dictionaries changes which strings appear. A
        /// missing key, or a value that is not a string, gives null content.
        /// </summary>
        private void RefreshMenuLabels()
        {
            Label lb = UIHelper.FindVisualChild<Label>((DependencyObject)this.MainMenuItemActivateUpgrade.Header);
            lb.Content = this.Resources.MergedDictionaries[1]["MenuItemActivate"] as string;


            lb = UIHelper.FindVisualChild<Label>((DependencyObject)this.MainMenuItemAbout.Header);
            lb.Content = this.Resources.MergedDictionaries[1]["MenuItemAbout"] as string;


            lb = UIHelper.FindVisualChild<Label>((DependencyObject)this.MainMenuItemShare.Header);
            lb.Content = this.Resources.MergedDictionaries[1]["MenuItemShare"] as string;


            lb = UIHelper.FindVisualChild<Label>((DependencyObject)this.MainMenuItemPurchase.Header);
            lb.Content = this.Resources.MergedDictionaries[1]["MenuItemPurchase"] as string;


            lb = UIHelper.FindVisualChild<Label>((DependencyObject)this.MainMenuItemHelp.Header);
            lb.Content = this.Resources.MergedDictionaries[1]["MenuItemHelp"] as string;


            lb = UIHelper.FindVisualChild<Label>((DependencyObject)this.MainMenuItemFeedback.Header);
            lb.Content = this.Resources.MergedDictionaries[1]["MenuItemFeedback"] as string;


            lb = UIHelper.FindVisualChild<Label>((DependencyObject)this.MainMenuItemUserGuide.Header);
            lb.Content = this.Resources.MergedDictionaries[1]["MenuItemUserGuide"] as string;
        }

        /// <summary>
        /// Applies a licence mode to the shell. The first call creates the shell regions and starts
        /// the update check, except for WithoutSyncAndNewVersion. It hides an open licence window
        /// and clears the dialog-shutdown flag, updates the device count and header, shows this
        /// window and relabels the menu.
        /// </summary>
        private void OnUpdateLicenseMode(LicenseMode mode)
        {
            if (!this.IsShellViewsAndRegionsCreated)
            {
                this.IsShellViewsAndRegionsCreated = true;
                this.CreateShellViewsAndRegions();


                if (this.applicationSettings.AppBuildType != AppBuildType.WithoutSyncAndNewVersion)
                {
                    CheckForUpdates(false);
                }
            }

            this.applicationSettings.LicenseMode = mode;

            if (IsWindowOpen<DeviceLicenceManagementMainWindow>())
            {                
                this.deviceLicenceManagementMainWindow.Hide();
                CanBeShutdownFromDialogWindow = false;
            }


            this.applicationSettings.RegisteredDeviceCount = this.deviceManager.RegisteredDeviceCount();
            this.ViewModel.RefreshLicenceInformationHeaderTitleText();
            this.Show();
            // Must run before the mode-specific changes below, because it resets the
            // ActivateUpgrade label that ProductActive then replaces with the upgrade text.
            RefreshMenuLabels();

            // Menu items and the purchase button are only ever collapsed here, never made visible
            // again, so a later mode change does not restore them. Modes other than ProductActive
            // and ProductDemo keep the relabelled menu as it is.
            if (this.applicationSettings.LicenseMode.Equals(LicenseMode.ProductActive))
            {
                if (this.applicationSettings.AppProductType.Equals(AppProductType.FamilyEdition))
                {
                    this.MainMenuItemActivateUpgrade.Visibility = Visibility.Collapsed;
                    this.MainMenuItemPurchase.Visibility = Visibility.Collapsed;
                    this.PurchaseButton.Visibility = Visibility.Collapsed;
                }

                Label lb = UIHelper.FindVisualChild<Label>((DependencyObject)this.MainMenuItemActivateUpgrade.Header);
                lb.Content = Resources.MergedDictionaries[1]["MenuItemUpgrade"] as string;

                if (this.applicationSettings.AppBuildType != AppBuildType.WithoutSyncAndNewVersion)
                {

                    // A visible scan report button is the sign that data is already on screen;
                    // only then is the display mode switched to show backup and restore buttons
                    // and the data rescanned for the new licence.
                    if (this.ScanReportButton.Visibility == Visibility.Visible)
                    {
                        var deviceLicenseManagementService = ServiceLocator.Current.GetInstance<DeviceLicenseManagementService>();
                        deviceLicenseManagementService.CurrentDeviceDisplayMode = DeviceDisplayMode.WithBackupAndRestoreActionButton;
                        var regionsService = ServiceLocator.Current.GetInstance<IRegionsService>();
                        regionsService.RescanDataAfterActivation();
                    }

                }
            }
            else if (this.applicationSettings.LicenseMode.Equals(LicenseMode.ProductDemo))
            {
                this.MainMenuItemActivateUpgrade.Visibility = Visibility.Collapsed;
                this.MainMenuItemPurchase.Visibility = Visibility.Collapsed;
                this.PurchaseButton.Visibility = Visibility.Collapsed;

                if (this.applicationSettings.AppBuildType != AppBuildType.WithoutSyncAndNewVersion)
                {
                    if (this.ScanReportButton.Visibility == Visibility.Visible)
                    {
                        var deviceLicenseManagementService = ServiceLocator.Current.GetInstance<DeviceLicenseManagementService>();
                        deviceLicenseManagementService.CurrentDeviceDisplayMode = DeviceDisplayMode.WithBackupAndRestoreActionButton;
                        var regionsService = ServiceLocator.Current.GetInstance<IRegionsService>();
                        regionsService.RescanDataAfterActivation();
                    }
                }
            }
        }

        public void ShowScanReportButton()
        {
            this.ScanReportButton.Visibility = Visibility.Visible;
        }

        public void HideScanReportButton()
        {
            this.ScanReportButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Turns off the remind-later choice in the updater, then starts it against the configured
        /// update URL.
        /// </summary>
        private void CheckForUpdates(bool displayResult)
        {
            AutoUpdaterDotNET.AutoUpdater.LetUserSelectRemindLater = false;

            ApplicationConfiguration config = applicationConfigurationLoader.getApplicationConfiguration();
            AutoUpdaterDotNET.AutoUpdater.Start(config.UpdateUrl);
        }

        /// <summary>
        /// Opens the manual from a worker thread; the switch has only a default branch, so every
        /// build type behaves the same. With internet access the web manual opens directly on the
        /// worker thread. Otherwise the local manual is opened synchronously on the UI thread
        /// through Dispatcher.Invoke. The try block only covers starting the worker; exceptions
        /// inside DoWork end up in the worker's completion arguments, which nothing reads.
        /// </summary>
        private void OpenUserGuide()
        {
            try
            {
                BackgroundWorker bw = new BackgroundWorker();

                bw.DoWork += (object s, DoWorkEventArgs e) =>
                {
                    switch (this.applicationSettings.AppBuildType)
                    {
                        default:
                            {
                                if (SoftwareUpdateService.InternetHelper.IsInternetAvailable())
                                {
                                    HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().WebManualUrl);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().LocalManualUrl);
                                    }));
                                }
                                break;
                            }
                    }
                };

                bw.RunWorkerAsync();
            }
            catch (Exception exc)
            {
                this.logger.Log(exc.ToString(), Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Any mouse press in the window moves keyboard focus to BottomGrid, taking it away from
        /// whatever control held it.
        /// </summary>
        private void CustomMainWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BottomGrid.Focus();
        }
    }
}
