/*
 * Shows the page that asks the user to trust this computer during export to a device. The
 * constructor stores its injected services and fills two localized text parts from resources. Back
 * returns the export main window to the page for the state named
 * HavePairedDeviceButWithDifferentPairingGuidId, then stops the connected-device search. Skin
 * resources are registered when the control finishes initializing.
 */
using System;
using System.Windows;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.Core.Views
{
    public partial class TrustComputerExportToDeviceControlView : System.Windows.Controls.UserControl, ITrustComputerExportToDeviceControlView
    {
        private readonly IConnectedDeviceProvider iConnectedDeviceProvider;
        private readonly IRegionManager regionManager;
        private readonly IServiceLocator serviceLocator;
        private readonly IAnalyticsApi analyticsApi;
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IApplicationCore applicationCore;

        #region Ctor

        public TrustComputerExportToDeviceControlView(IEventAggregator eventAggregator,
            IApplicationCore applicationCore,
            IConnectedDeviceProvider iConnectedDeviceProvider,
            IRegionManager regionManager,
            IServiceLocator serviceLocator,
            IAnalyticsApi analyticsApi,
            IChangeSkinManager changeSkinManager)
        {
            // Assigned before InitializeComponent because the Initialized handler uses this field,
            // and that handler can run while the XAML loads.
            this.changeSkinManager = changeSkinManager;
            this.InitializeComponent();
            this.iConnectedDeviceProvider = iConnectedDeviceProvider;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.analyticsApi = analyticsApi;
            this.changeSkinManager = changeSkinManager;
            this.applicationCore = applicationCore;

            // The language dictionary is set on Resources before FindResource reads the two text
            // parts.
            LanguagesManager.SetLanguageDictionary(Resources);

            this.TrustComputerControlViewMainTextPart1.Text = (string)this.FindResource("TrustComputerControlViewMainTextPart1");
            this.TrustComputerControlViewMainTextPart2.Text = (string)this.FindResource("TrustComputerControlViewMainTextPart2");
        }

        #endregion

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // The main window is resolved at click time from ServiceLocator.Current, and the cast
            // throws if the registered instance does not implement IExportToDeviceMainWindow.
            var exportToDeviceMainWindow = (IExportToDeviceMainWindow)ServiceLocator.Current.GetInstance(typeof(IExportToDeviceMainWindow));
            // The page is switched first, and the search is stopped afterwards.
            exportToDeviceMainWindow.ShowPageAccordingToState(ExportToDeviceGuiOperationState.HavePairedDeviceButWithDifferentPairingGuidId);
            // The device search stops, as when the window is closed, so its next poll does not bring
            // this page back.
            var exportToConnectedDeviceProvider = ServiceLocator.Current.GetInstance<IExportToConnectedDeviceProvider>();
            exportToConnectedDeviceProvider.StopReportingProgress = true;
            exportToConnectedDeviceProvider.StopSearchingForConnectedDevice();
        }

        private void TrustComputerControlView_OnInitialized(object sender, EventArgs e)
        {
            // Registers the named root control with the skin manager once XAML initialization has
            // finished.
            this.changeSkinManager.AddSkinResource(this.TrustComputerUserControl);
        }
    }
}
