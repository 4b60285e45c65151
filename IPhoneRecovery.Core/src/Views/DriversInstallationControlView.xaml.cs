/*
 * Code-behind for a driver-installation screen: the constructor keeps injected services, the
 * initialization handler registers the control with the skin manager, and the back button switches
 * the main center region to the connect-device view, creating and registering that view on first
 * use.
 */
namespace IPhoneRecovery.Core.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Logging;
    using Microsoft.Practices.Composite.Regions;
    using Microsoft.Practices.ServiceLocation;
    using IPhoneRecovery.ApplicationSettings.Common;
    using IPhoneRecovery.Infrastructure.Services;
    using IPhoneRecovery.Infrastructure.ViewModels;
    using IPhoneRecovery.Infrastructure.Views;

    public partial class DriversInstallationControlView : UserControl, IDriversInstallationControlView
    {
        private IConnectedDeviceProvider connectedDeviceProvider;
        private IRegionManager regionManager;
        private IServiceLocator serviceLocator;
        private IChangeSkinManager changeSkinManager;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IApplicationCore applicationCore;
        private IAnalyticsApi analyticsApi;
        private ILoggerFacade logger;

        public DriversInstallationControlView(IEventAggregator eventAggregator
          , IConnectedDeviceProvider iConnectedDeviceProvider
          , IRegionManager regionManager
          , IServiceLocator serviceLocator
          , IChangeSkinManager iChangeSkinManager
          , IApplicationConfigurationLoader applicationConfigurationLoader
          , IApplicationSettings applicationSettings
          , IApplicationCore applicationCore, IAnalyticsApi analyticsApi
          , ILoggerFacade logger)
        {
            // Assigned before InitializeComponent since the Initialized handler that uses it may
            // be raised while the markup loads.
            this.changeSkinManager = iChangeSkinManager;

            InitializeComponent();
            this.connectedDeviceProvider = iConnectedDeviceProvider;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.applicationCore = applicationCore;
            this.analyticsApi = analyticsApi;
            this.logger = logger;
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // The region must already be registered under this name in the region manager.
            IRegion region = regionManager.Regions["MainCenterContentRegion"];

            object oView = region.GetView("ConnectDeviceControlView");

            // The view is looked up by name first, so only the first back click resolves a new
            // instance through the service locator; later clicks, and other code using the same
            // name, reuse it.
            if (oView == null)
            {
                oView = serviceLocator.GetInstance(typeof(IConnectDeviceControlView));
                region.Add(oView, "ConnectDeviceControlView");
            }

            // Activation makes this view the one the region shows; it is needed whether the view
            // was found or just added.
            region.Activate(oView);
        }

        private void DriversInstallationControlView_OnInitialized(object sender, EventArgs e)
        {
            this.changeSkinManager.AddSkinResource(this.DriversInstallationUserControl);
        }
    }
}
