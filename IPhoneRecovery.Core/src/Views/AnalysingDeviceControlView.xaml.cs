/*
 * Code-behind for a progress screen shown while a device is analysed: the constructor keeps
 * injected services, loads the language dictionary and fills the four prompt text blocks from it,
 * RefreshDeviceInfo writes the device name and product type into a text block, and the stop button
 * opens a modal dialog. The view's Model is simply its DataContext, so whatever is assigned there
 * becomes the binding source for the markup.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using Timer = System.Threading.Timer;

namespace IPhoneRecovery.Core.Views
{
    using IPhoneRecovery.ApplicationSettings.Common;
    using IPhoneRecovery.Infrastructure.Common;
    using IPhoneRecovery.Infrastructure.Services;
    using IPhoneRecovery.Infrastructure.ViewModels;
    using IPhoneRecovery.Infrastructure.Views;
    using IPhoneRecovery.Models;

    public partial class AnalysingDeviceControlView : UserControl, IAnalysingDeviceControlView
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
        private StopAnalysingDialogWindow stopAnalysingDialogWindow;

        public AnalysingDeviceControlView(IEventAggregator eventAggregator
          , IConnectedDeviceProvider iConnectedDeviceProvider
          , IDeviceLicenseManagementService iRecoverFromConnectedDeviceService
          , IRegionManager regionManager
          , IServiceLocator serviceLocator
          , IChangeSkinManager iChangeSkinManager
          , IApplicationConfigurationLoader applicationConfigurationLoader
          , IApplicationSettings applicationSettings
          , IAnalyticsApi analyticsApi
          , ILoggerFacade logger
          , IApplicationCore applicationCore)
        {
            // Assigned before InitializeComponent so that the skin handler can use it even if the
            // markup raises that event while it loads.
            this.changeSkinManager = iChangeSkinManager;

            InitializeComponent();
            this.connectedDeviceProvider = iConnectedDeviceProvider;
            this.recoverFromConnectedDeviceService = iRecoverFromConnectedDeviceService;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.applicationCore = applicationCore;
            this.analyticsApi = analyticsApi;
            this.logger = logger;
            this.stopAnalysingDialogWindow = new StopAnalysingDialogWindow();

            // Must run before the FindResource calls below, which throw if a key is absent, and
            // the string casts fail if a resource is not a string.
            IPhoneRecovery.ApplicationSettings.Common.LanguagesManager.SetLanguageDictionary(this.Resources);

            this.AnalysingDeviceControlViewPleaseWaitWeWillScanYourDevicePart1.Text = (string)this.FindResource("AnalysingDeviceControlViewPleaseWaitWeWillScanYourDevicePart1");
            this.AnalysingDeviceControlViewPleaseWaitWeWillScanYourDevicePart2.Text = (string)this.FindResource("AnalysingDeviceControlViewPleaseWaitWeWillScanYourDevicePart2");
            this.AnalysingDeviceControlViewTipPleaseNoteThatNotUsingYourDevicePart1.Text = (string)this.FindResource("AnalysingDeviceControlViewTipPleaseNoteThatNotUsingYourDevicePart1");
            this.AnalysingDeviceControlViewTipPleaseNoteThatNotUsingYourDevicePart2.Text = (string)this.FindResource("AnalysingDeviceControlViewTipPleaseNoteThatNotUsingYourDevicePart2");
        }

        /// <summary>
        /// Registers this control with the skin manager so the current skin resources apply to it.
        /// </summary>
        private void DeviceConnectedUserControlView_OnLoaded(object sender, EventArgs e)
        {
            this.changeSkinManager.AddSkinResource(this.DeviceConnectedUserControl);
        }

        /// <summary>
        /// Requires a non-null deviceInfo. With name "Phone" and product type "X1" the text becomes
        /// "Phone", a line break, "(X1)" and a trailing line break, since AppendLine adds one after
        /// the already prefixed break; an empty or null product type leaves just the name.
        /// </summary>
        public void RefreshDeviceInfo(IDeviceInfo deviceInfo)
        {
            var deviceName = deviceInfo.DeviceName;
            var productType = deviceInfo.ProductType;

            var textToShow = new StringBuilder(deviceName);

            if (!string.IsNullOrEmpty(productType))
            {
                textToShow.AppendLine(Environment.NewLine + "(" + productType + ")");
            }

            this.ConnectedDeviceInfoTextBlock.Text = textToShow.ToString();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            // Its OK stops the device backup; one dialog is reused, since it hides on close.
            this.stopAnalysingDialogWindow.ShowDialog();
        }

        /// <summary>
        /// Reads back through an as-cast, so it returns null when the DataContext holds something
        /// that does not implement the model interface.
        /// </summary>
        public IAnalysingDeviceControlViewModel Model
        {
            get
            {
                return this.DataContext as IAnalysingDeviceControlViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }
    }
}
