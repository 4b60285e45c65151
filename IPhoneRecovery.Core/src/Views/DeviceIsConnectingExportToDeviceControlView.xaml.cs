/*
 * Shows the export dialog page for a device that is still connecting. The main window's
 * ShowPageAccordingToState resolves this page through the service locator for the
 * DeviceIsConnecting state, and that method also sets the matching title. The constructor only
 * stores the injected services. The control's own behavior is applying the current skin when it
 * loads.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for DeviceIsConnectingExportToDeviceControlView.xaml
    /// </summary>
    public partial class DeviceIsConnectingExportToDeviceControlView : UserControl, IDeviceIsConnectingExportToDeviceControlView
    {
        private IConnectedDeviceProvider connectedDeviceProvider;
        private IDeviceLicenseManagementService recoverFromConnectedDeviceService;
        private IRegionManager regionManager;
        private IServiceLocator serviceLocator;
        private IChangeSkinManager changeSkinManager;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IApplicationCore applicationCore;
        private IAnalyticsApi analyticsApi;
        private ILoggerFacade logger;

        public DeviceIsConnectingExportToDeviceControlView(IEventAggregator eventAggregator, IConnectedDeviceProvider iConnectedDeviceProvider, 
            IRegionManager regionManager, IServiceLocator serviceLocator, IChangeSkinManager iChangeSkinManager, 
            IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, 
            IAnalyticsApi analyticsApi, ILoggerFacade logger, IApplicationCore applicationCore)
        {
            this.changeSkinManager = iChangeSkinManager;
            this.InitializeComponent();
            this.connectedDeviceProvider = iConnectedDeviceProvider;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.applicationCore = applicationCore;
            this.analyticsApi = analyticsApi;
            this.logger = logger;
        }

        /// <summary>
        /// Loaded can fire again each time the control re-enters the visual tree, for example when
        /// the region switches back to it, so DeviceConnectedUserControl can be passed to the skin
        /// manager more than once.
        /// </summary>
        private void DeviceConnectedUserControlView_OnLoaded(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(this.DeviceConnectedUserControl);
        }
    }
}
