/*
 * Code-behind for a WPF user control shown when required device software is missing. The
 * constructor stores the injected services, loads the XAML, and merges the language dictionary
 * into the control's resources. It then fills two text blocks from that dictionary. Clicking the
 * download link queues the opening of a configured address on the dispatcher and records an
 * analytics event, and any exception raised in the handler is logged instead of escaping. On
 * initialization the control's root element is registered with the skin manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for DeviceSwNotInstalledControlView.xaml
    /// </summary>
    public partial class DeviceSwNotInstalledControlView : IDeviceSwNotInstalledControlView
    {
        #region implementation of Constructors and Destructors

        /// <summary>
        /// implementation of connectedDeviceProvider
        /// </summary>
        private readonly IConnectedDeviceProvider connectedDeviceProvider;

        private readonly IDeviceLicenseManagementService recoverFromConnectedDeviceService;

        private readonly IRegionManager regionManager;

        private readonly IServiceLocator serviceLocator;

        private IChangeSkinManager changeSkinManager;

        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;

        private readonly IApplicationSettings applicationSettings;

        private readonly IAnalyticsApi analyticsApi;

        private readonly ILoggerFacade logger;

        /// <summary>
        /// Creates a new instance of <see cref="DeviceSwNotInstalledControlView"/>.
        /// </summary>
        /// <param name="iConnectedDeviceProvider">ConnectedDeviceProvider to create.</param>
        /// <param name="regionManager">RegionManager to create.</param>
        /// <param name="serviceLocator">ServiceLocator to create.</param>
        public DeviceSwNotInstalledControlView(IEventAggregator eventAggregator, IConnectedDeviceProvider iConnectedDeviceProvider, IDeviceLicenseManagementService iRecoverFromConnectedDeviceService, IRegionManager regionManager, IServiceLocator serviceLocator, IChangeSkinManager iChangeSkinManager, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IAnalyticsApi analyticsApi, ILoggerFacade logger)
        {
            // Set before InitializeComponent because a handler wired in the XAML can run while the
            // markup loads, and it calls into the skin manager.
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

            // The language dictionary must be merged before the FindResource calls below so that
            // the keys it supplies can be found. In WPF, FindResource throws when a key is not
            // found at all.
            LanguagesManager.SetLanguageDictionary(this.Resources);

            // Each text block gets its localized text in code. The cast to string assumes the
            // resource stored under that key is a string.
            this.DeviceSwNotInstalledControlViewInstallLatestITunesPart1.Text = (string)FindResource("DeviceSwNotInstalledControlViewInstallLatestITunesPart1");
            this.DeviceSwNotInstalledControlViewInstallLatestITunesPart2.Text = (string)FindResource("DeviceSwNotInstalledControlViewInstallLatestITunesPart2");
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Handles the RequestNavigate event of the download link.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.RequestNavigateEventArgs"/> instance containing the event data.</param>
        private void DownloadSw_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The lambda, including the configuration lookup, runs later on the dispatcher.
                // Exceptions it raises there are therefore not caught by this try block.
                Dispatcher.BeginInvoke((Action)(() =>
                    HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().ITunesDownload)
                ));

                // The event is published right after the link is queued, before the link has
                // actually been opened.
                analyticsApi.PublishMessageEvent("DownloadITunesButtonClicked");
            }
            catch( Exception ex)
            {
                // The full exception text is logged at medium priority, and the handler then
                // returns normally.
                logger.Log(ex.ToString(), Category.Exception, Priority.Medium);
            }
        }

        private void DeviceSwNotInstalledControlView_OnInitialized(object sender, EventArgs e)
        {
            // Registers the named root element with the skin manager so the current skin's
            // resources apply to it.
            changeSkinManager.AddSkinResource(DeviceNotFoundUserControl);
        }

        #endregion
    }
}
