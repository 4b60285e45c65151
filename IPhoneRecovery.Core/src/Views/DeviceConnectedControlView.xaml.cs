/*
 * Code-behind for the panel shown while a device is connected. The constructor stores the injected
 * services, applies the language resources and fills the two main texts from them.
 * RefreshDeviceInfo writes the device name and type into the panel. The start-scan handler records
 * an analytics event and, when the region service holds a device, stops device searching, points
 * the device's backup location into the custom backup folder, and hands the device to the
 * licence-management service to recover. The not-enough-space message is shown and hidden through
 * its two public methods, and a new scan always hides it first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Regions;

using Microsoft.Practices.ServiceLocation;


using Microsoft.Practices.Composite.Events;


using IPhoneRecovery.Infrastructure.Services;


using IPhoneRecovery.Infrastructure.Views;


using IPhoneRecovery.ApplicationSettings.Common;

using IPhoneRecovery.Models;

namespace IPhoneRecovery.Core.Views
{
    public partial class DeviceConnectedControlView : UserControl, IDeviceConnectedControlView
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
        private IDeviceManager deviceManager;
        private List<IRecoveryModule> recoveryModules;
        private IRegionsService regionsService;



        public DeviceConnectedControlView(IEventAggregator eventAggregator,
            IConnectedDeviceProvider iConnectedDeviceProvider, IRegionManager regionManager,
            IServiceLocator serviceLocator, IChangeSkinManager iChangeSkinManager,
            IApplicationConfigurationLoader applicationConfigurationLoader,
            IApplicationSettings applicationSettings,
            IAnalyticsApi analyticsApi,
            ILoggerFacade logger,
            IApplicationCore applicationCore,
            IRegionsService regionsService,
            IDeviceManager deviceManager
            )
        {
            changeSkinManager = iChangeSkinManager;
            InitializeComponent();
            connectedDeviceProvider = iConnectedDeviceProvider;
            this.serviceLocator = serviceLocator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.applicationCore = applicationCore;
            this.analyticsApi = analyticsApi;
            this.logger = logger;
            this.regionsService = regionsService;
            this.deviceManager = deviceManager;

            // The language dictionary is set on this control's Resources before the FindResource
            // calls. FindResource throws if a key is missing from every reachable dictionary.
            LanguagesManager.SetLanguageDictionary(this.Resources);


            this.DeviceConnectedControlViewMainTextPart1.Text = (string)FindResource("DeviceConnectedControlViewMainTextPart1");
            this.DeviceConnectedControlViewMainTextPart2.Text = (string)FindResource("DeviceConnectedControlViewMainTextPart2");

        }

        /// <summary>
        /// The skin is added on Loaded rather than in the constructor, so it is applied once the
        /// control is part of the visual tree.
        /// </summary>
        private void DeviceConnectedUserControlView_OnLoaded(object sender, System.EventArgs e)
        {
            changeSkinManager.AddSkinResource(DeviceConnectedUserControl);
        }

        /// <summary>
        /// A null deviceInfo throws. With name "A" and product type "B" the text is "A", a blank
        /// line break, "(B)" and a trailing line break, because both Environment.NewLine and
        /// AppendLine add a newline. With no product type the text is just the name.
        /// </summary>
        public void RefreshDeviceInfo(IDeviceInfo deviceInfo)
        {
            string deviceName = deviceInfo.DeviceName;
            string productType = deviceInfo.ProductType;

            StringBuilder sb = new StringBuilder(deviceName);
            if (!string.IsNullOrEmpty(productType))
            {
                sb.AppendLine(Environment.NewLine + "(" + productType + ")");
            }
            this.ConnectedDeviceInfoTextBlock.Text = sb.ToString();
           
        }

        private void StartScanButton_OnClick(object sender, RoutedEventArgs e)
        {
            HideNotEnoughFreeSpaceTextBox();


           



            // This event is published before the null check, so a click with no device present is
            // still recorded.
            analyticsApi.PublishRecoverFromDeviceButtonEvent("Device - start scan", regionsService.DeviceInfo);


            if (regionsService.DeviceInfo != null)
            {
                connectedDeviceProvider.StopSearchingForConnectedDevice();
                // The backup goes in a subfolder named after the DeviceId inside
                // CustomBackupFolder. ApplicationCore empties that folder at startup, so backups
                // from earlier runs do not persist there.
                regionsService.DeviceInfo.BackupLocation = System.IO.Path.Combine(applicationConfigurationLoader.getApplicationConfiguration().CustomBackupFolder, regionsService.DeviceInfo.DeviceId);

                IDeviceInfo deviceInfo = regionsService.DeviceInfo;

                IDeviceLicenseManagementService deviceLicenseManagementService = ServiceLocator.Current.GetInstance<IDeviceLicenseManagementService>();


                // The current dispatcher is stored before Recover so that later work can post back
                // to this UI thread.
                regionsService.CurrentDispatcher = this.Dispatcher;

                IAnalysingDeviceControlView analysingDeviceControlView = ServiceLocator.Current.GetInstance<IAnalysingDeviceControlView>();

                // The analysing view is given the device before recovery starts, so it shows the
                // right device when it appears.
                analysingDeviceControlView.RefreshDeviceInfo(regionsService.DeviceInfo);
                
                deviceLicenseManagementService.IsRecoveryFromDevice = true;
                // Recover takes the local variable by ref, so any replacement it makes changes
                // only the local variable and not regionsService.DeviceInfo.
                deviceLicenseManagementService.Recover(ref deviceInfo);

            }
        }

        public void ShowNotEnoughFreeSpaceTextBox(string bytesRequiredMessage, string driveLetter)
        {
            // The two arguments fill placeholders 0 and 1 of the localized format string; if the
            // string holds a higher placeholder, Format throws FormatException.
            NotEnoughFreeSpaceTextBox.Text = string.Format((string)FindResource("DeviceConnectedControlViewNotEnoughFreeSpaceTextBox"), bytesRequiredMessage, driveLetter);
            NotEnoughFreeSpaceTextBox.Visibility = Visibility.Visible;

        }

        public void HideNotEnoughFreeSpaceTextBox()
        {
            NotEnoughFreeSpaceTextBox.Visibility = Visibility.Collapsed;
        }
    }
}
