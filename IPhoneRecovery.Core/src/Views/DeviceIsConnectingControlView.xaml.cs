/*
 * Code-behind for a WPF user control shown while a device connects. The constructor stores the
 * injected services and loads the XAML. When the control loads, its handler registers the
 * control's root element with the skin manager so the current skin applies to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for DeviceIsConnectingControlView.xaml
    /// </summary>
    public partial class DeviceIsConnectingControlView : IDeviceIsConnectingControlView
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

        private readonly IApplicationCore applicationCore;

        private readonly IAnalyticsApi analyticsApi;

        private readonly ILoggerFacade logger;

        /// <summary>
        /// Creates a new instance of <see cref="DeviceIsConnectingControlView"/>.
        /// </summary>
        /// <param name="iConnectedDeviceProvider">ConnectedDeviceProvider to create.</param>
        /// <param name="regionManager">RegionManager to create.</param>
        /// <param name="serviceLocator">ServiceLocator to create.</param>
        public DeviceIsConnectingControlView(IEventAggregator eventAggregator, IConnectedDeviceProvider iConnectedDeviceProvider, IRegionManager regionManager, IServiceLocator serviceLocator, IChangeSkinManager iChangeSkinManager, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IAnalyticsApi analyticsApi, ILoggerFacade logger, IApplicationCore applicationCore)
        {
            // The skin manager is assigned before InitializeComponent so that it is already set if
            // a handler wired in the XAML runs while the markup is being loaded.
            changeSkinManager = iChangeSkinManager;

            // InitializeComponent loads the XAML and creates the named elements, including
            // DeviceConnectedUserControl, which the handler below passes to the skin manager.
            // Reading those elements before this call would give null.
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

        #endregion

        #region Handlers

        /// <summary>
        /// Handles the <see cref="E:Loaded"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void DeviceConnectedUserControlView_OnLoaded(object sender, EventArgs e)
        {
            // Hands the root element to the skin manager so the active skin's resources are
            // applied to it. It depends on both the stored skin manager and the element created by
            // InitializeComponent, so it only works after construction has finished.
            changeSkinManager.AddSkinResource(DeviceConnectedUserControl);
        }
        #endregion
    }
}
