/*
 * Code-behind for a screen that asks for a device to be connected: the constructor stores injected
 * services and a troubleshooting dialog, the initialization handler registers the control with the
 * skin manager, and the hyperlink handler publishes an analytics event and then opens the
 * troubleshooting dialog. No other behaviour is attached to this screen here.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Core.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Logging;
    using Microsoft.Practices.Composite.Regions;
    using Microsoft.Practices.ServiceLocation;
    using IPhoneRecovery.ApplicationSettings.Common;
    using IPhoneRecovery.Infrastructure.Services;
    using IPhoneRecovery.Infrastructure.ViewModels;
    using IPhoneRecovery.Infrastructure.Views;

    public partial class ConnectDeviceExportToDeviceControlView : UserControl, IConnectDeviceExportToDeviceControlView
    {
        private IConnectedDeviceProvider connectedDeviceProvider;
        private IDeviceLicenseManagementService deviceLicenseManagementService;
        private IRegionManager regionManager;
        private IServiceLocator serviceLocator;
        private IChangeSkinManager changeSkinManager;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IApplicationCore applicationCore;
        private IAnalyticsApi analyticsApi;
        private ILoggerFacade logger;
        /// <summary>
        /// Injected once, so every hyperlink click shows this same dialog instance.
        /// </summary>
        private IConnectingDeviceTroubleshootingDialogWindow connectingDeviceTroubleshootingDialogWindow;

        public ConnectDeviceExportToDeviceControlView(IEventAggregator eventAggregator
          , IConnectedDeviceProvider iConnectedDeviceProvider
          , IDeviceLicenseManagementService deviceLicenseManagementService
          , IRegionManager regionManager
          , IServiceLocator serviceLocator
          , IChangeSkinManager changeSkinManager
          , IApplicationConfigurationLoader applicationConfigurationLoader
          , IApplicationSettings applicationSettings
          , IAnalyticsApi analyticsApi
          , ILoggerFacade logger
          , IApplicationCore applicationCore, IConnectingDeviceTroubleshootingDialogWindow connectingDeviceTroubleshootingDialogWindow)
        {
            // Set before InitializeComponent because the Initialized handler, which uses it, can
            // be raised while the markup loads; assigning it later could leave it null there.
            this.changeSkinManager = changeSkinManager;

            InitializeComponent();
            this.connectedDeviceProvider = iConnectedDeviceProvider;
            this.deviceLicenseManagementService = deviceLicenseManagementService;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.applicationCore = applicationCore;
            this.analyticsApi = analyticsApi;
            this.logger = logger;
            this.connectingDeviceTroubleshootingDialogWindow = connectingDeviceTroubleshootingDialogWindow;
        }

        /// <summary>
        /// Applies the current skin resources to the root control once it is initialized.
        /// </summary>
        private void ConnectDeviceControlView_OnInitialized(object sender, EventArgs e)
        {
            this.changeSkinManager.AddSkinResource(this.ConnectDeviceUserControl);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The analytics event is published first, so if publishing throws the dialog is
                // not shown; any exception from either call is swallowed, leaving the screen as it
                // was.
                analyticsApi.PublishButtonEvent("Connect Device - Button Troubleshooting");
                // ShowDialog blocks until the troubleshooting window closes.
                connectingDeviceTroubleshootingDialogWindow.ShowDialog();
            }
            catch (Exception)
            {
            }

        }
    }
}
