/*
 * A user control for the device-connection screen. The container passes every service to the
 * constructor, which stores them in fields. When the control is initialized, it hands its named
 * root element to the skin manager. A hyperlink in its markup does not navigate: a click reports a
 * button event to analytics and then opens the troubleshooting dialog.
 */
using System;
using System.Windows.Controls;
using System.Windows.Navigation;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.Core.Views
{
    public partial class ConnectDeviceControlView : UserControl, IConnectDeviceControlView
    {
        IConnectedDeviceProvider connectedDeviceProvider;
        IDeviceLicenseManagementService deviceLicenseManagementService;
        private readonly IRegionManager regionManager;
        private readonly IServiceLocator serviceLocator;
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        private readonly IApplicationSettings applicationSettings;
        private readonly IApplicationCore applicationCore;
        private readonly IAnalyticsApi analyticsApi;
        private readonly ILoggerFacade logger;
        private readonly IConnectingDeviceTroubleshootingDialogWindow connectingDeviceTroubleshootingDialogWindow;

        #region Constructor

        /// <summary>
        /// Constructor container dependency injection to application
        /// </summary>
        public ConnectDeviceControlView(IEventAggregator eventAggregator, IConnectedDeviceProvider iConnectedDeviceProvider, IDeviceLicenseManagementService deviceLicenseManagementService, IRegionManager regionManager, IServiceLocator serviceLocator, IChangeSkinManager changeSkinManager, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IAnalyticsApi analyticsApi, ILoggerFacade logger, IApplicationCore applicationCore, IConnectingDeviceTroubleshootingDialogWindow connectingDeviceTroubleshootingDialogWindow)
        {
            // Assigned before InitializeComponent because an Initialized handler attached in
            // markup runs while InitializeComponent loads that markup.
            // ConnectDeviceControlView_OnInitialized dereferences this field, so a later
            // assignment would leave it null at that moment.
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
              

        #endregion
        #region Private methods
        private void ConnectDeviceControlView_OnInitialized(object sender, EventArgs e)
        {
            // ConnectDeviceUserControl is the element named in markup; it is passed to the skin
            // manager once, when this control finishes initializing.
            changeSkinManager.AddSkinResource(ConnectDeviceUserControl);
        }
        #endregion

        /// <summary>
        /// The target URI carried by RequestNavigateEventArgs is never read; the click only
        /// triggers the analytics event and the dialog below.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Order matters inside the try: the event is published first, so if publishing throws,
            // the dialog is not shown. Any exception from either call is caught here and goes no
            // further than this handler.
            try
            {
                analyticsApi.PublishButtonEvent("Connect Device - Button Troubleshooting");
                connectingDeviceTroubleshootingDialogWindow.ShowDialog();
            }
            catch (Exception)
            {
                
            }
        }


    }
}
