/*
 * Drives the dashboard button of the home page. Clicking it publishes a home page item selected
 * event carrying the dashboard title, and every subscriber, this view included, reacts to that
 * event. When the event names the dashboard, the button is marked selected and the scan report
 * view is activated in the modules region. Any other name deselects the button if it is selected.
 * The selection state is kept in a BaseButtonView held by this view, and skin resources are
 * attached when the control is initialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Forensic;
using IPhoneRecovery.Core.Properties;
using IPhoneRecovery.Infrastructure.Behaviours;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.Core.Views.DashboardButton
{
    /// <summary>
    /// Interaction logic for DashboardButtonView.xaml
    /// </summary>
    public partial class DashboardButtonView : UserControl, IDashboardButtonView
    {
        #region Private members

        private readonly IEventAggregator eventAggregator;
        private readonly BaseButtonView baseButtonView;
        private readonly IRegionManager regionManager;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        private readonly IApplicationSettings applicationSettings;
        private readonly IServiceLocator serviceLocator;
        private readonly IChangeSkinManager changeSkinManager;

        #endregion

        #region Constructor

        public DashboardButtonView(IEventAggregator eventAggregator,
                                         IRegionManager regionManager,
                                         IServiceLocator serviceLocator,
                                         IApplicationConfigurationLoader applicationConfigurationLoader,
                                         IApplicationSettings applicationSettings,
                                         IChangeSkinManager changeSkinManager)
        {
            this.changeSkinManager = changeSkinManager;
            this.eventAggregator = eventAggregator;
            this.serviceLocator = serviceLocator;
            this.regionManager = regionManager;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;

            InitializeComponent();

            baseButtonView = new BaseButtonView();

            // Subscribed without a thread option, so the handler runs on the publisher's thread;
            // clicks publish from the UI thread.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Subscribe(HomePageItemSelectedChanged);

            // The configured registry subkey prefixes the image names: a subkey X gives
            // X_DASHBOARD_on.png and X_DASHBOARD_off.png under Resources in this assembly.
            string resourcesSubKey = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;

            string imgUri = "/IPhoneRecovery.Core;component/Resources/" + resourcesSubKey + "_DASHBOARD_on.png";

            string strByNow_off = "/IPhoneRecovery.Core;component/Resources/" + resourcesSubKey + "_DASHBOARD_off.png";

            new System.Windows.Media.Imaging.BitmapImage(new Uri(imgUri, UriKind.Relative));
            new System.Windows.Media.Imaging.BitmapImage(new Uri(strByNow_off, UriKind.Relative));
        }

        #endregion

        #region Event handling

        private void HomePageItemSelectedChanged(HomePageItemSelectedEvent homePageItemSelectedEvent)
        {
            // Names are compared with the localized DashboardTitle resource, the same value that
            // DashboardButtonOnClick publishes.
            if (homePageItemSelectedEvent.ModuleName.Equals(Properties.Resources.DashboardTitle))
            {
                ActivateView();
            }
            else
            {
                // Any other module name deselects this button, but only when it is currently
                // selected.
                if (baseButtonView.ButtonSelected)
                {
                    baseButtonView.DeSelectButton();
                }
            }
        }

        /// <summary>
        /// Activates the view.
        /// </summary>
        public void ActivateView()
        {
            baseButtonView.SelectButton();

            // The region name and the view key must match those used when the view was added; the
            // key is the full type name of IScanReportDialogWindowView.
            IRegion activeRegion = regionManager.Regions["ModulesViewShellRegion"];
            object ScanReportDialogWindowView = activeRegion.GetView(typeof (IScanReportDialogWindowView).ToString());
            activeRegion.Activate(ScanReportDialogWindowView);

            ActivateLicenseRegion();
        }

        private void ActivateLicenseRegion()
        {

        }

        private void DashboardButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Selection goes through the event aggregator instead of calling ActivateView
            // directly, so every subscriber to the event, this view's handler included, sees the
            // same selection.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Publish(new HomePageItemSelectedEvent()
            {
                ModuleName = Properties.Resources.DashboardTitle
            });
        }

        private void DeviceInfoButtonView_OnInitialized(object sender, EventArgs e)
        {
            // Registers the module button control with the skin manager so the skin's resources
            // are applied to it.
            changeSkinManager.AddModuleButtonResource(DashboardModuleButtonUserControl);
        }

        #endregion
    }
}
