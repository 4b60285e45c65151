/*
 * Code-behind for a user control that fills two text blocks with localized text, opens a
 * configured download address when its link is followed, and registers a named element with the
 * skin manager. The constructor keeps the injected services, loads the language dictionary into
 * the control's own resources, and only then reads the two strings from them. The link handler
 * queues the work on the dispatcher. The skin manager is the one field in use before
 * InitializeComponent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.ApplicationSettings.Common;
using Microsoft.Practices.Composite.Events;
using IPhoneRecovery.ApplicationSettings;
using Microsoft.Practices.Composite.Logging;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Regions;
using IPhoneRecovery.Infrastructure.ViewModels;
using Microsoft.Practices.ServiceLocation;
using System.ComponentModel;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for DeviceSwNotInstalledExportToDeviceControlView.xaml
    /// </summary>
    public partial class DeviceSwNotInstalledExportToDeviceControlView : UserControl, IDeviceSwNotInstalledExportToDeviceControlView
    {
        private IConnectedDeviceProvider connectedDeviceProvider;
        private IDeviceLicenseManagementService recoverFromConnectedDeviceService;
        private IRegionManager regionManager;
        private IServiceLocator serviceLocator;
        private IChangeSkinManager changeSkinManager;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IAnalyticsApi analyticsApi;
        private ILoggerFacade logger;

        public DeviceSwNotInstalledExportToDeviceControlView(IEventAggregator eventAggregator, IConnectedDeviceProvider iConnectedDeviceProvider, IDeviceLicenseManagementService iRecoverFromConnectedDeviceService, 
            IRegionManager regionManager, IServiceLocator serviceLocator, IChangeSkinManager iChangeSkinManager, IApplicationConfigurationLoader applicationConfigurationLoader, 
            IApplicationSettings applicationSettings, IAnalyticsApi analyticsApi, ILoggerFacade logger)
        {
            // This is assigned before InitializeComponent because the Initialized handler below
            // uses it and may run during that call. If it were set later, the handler would see
            // null.
            changeSkinManager = iChangeSkinManager;

            InitializeComponent();

            this.connectedDeviceProvider = iConnectedDeviceProvider;
            this.recoverFromConnectedDeviceService = iRecoverFromConnectedDeviceService;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.analyticsApi = analyticsApi;
            this.logger = logger;

            // This must run before the FindResource calls below so that they find the localized
            // strings. FindResource throws if a key is not found.
            LanguagesManager.SetLanguageDictionary(this.Resources);

            DeviceSwNotInstalledControlViewInstallLatestITunesPart1.Text = (string)this.FindResource("DeviceSwNotInstalledControlViewInstallLatestITunesPart1");
            DeviceSwNotInstalledControlViewInstallLatestITunesPart2.Text = (string)this.FindResource("DeviceSwNotInstalledControlViewInstallLatestITunesPart2");
        }

        /// <summary>
        /// Handles the hyperlink's RequestNavigate event, which may be wired up in the markup. It
        /// opens the ITunesDownload address from the application configuration and does not use the
        /// link's own Uri.
        /// </summary>
        private void DownloadSw_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // BeginInvoke only queues the delegate, so it runs on the UI thread after this
                // handler returns. The configuration is read at that point, not at the moment the
                // link is clicked.
                this.Dispatcher.BeginInvoke(new Action( () => 
                {
                    HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().ITunesDownload);
                }));
            
            }
            catch (Exception ex)
            {
                // Logs the full exception text at Medium priority and lets the handler return
                // normally.
                logger.Log(ex.ToString(), Category.Exception, Priority.Medium); 
            }
        }
                
        /// <summary>
        /// Registers the element named DeviceNotFoundUserControl with the skin manager, so the
        /// field set at the top of the constructor must already hold a value.
        /// </summary>
        private void DeviceSwNotInstalledControlView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(DeviceNotFoundUserControl);
        }
    }
}
