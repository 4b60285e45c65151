/*
 * Shows a modal troubleshooting dialog over the shell, with localized title and iTunes install
 * texts and a link to a download page. Its services come in through the constructor, and the skin
 * manager is set first because the Initialized handler needs it. Clicking the link reads the
 * iTunes download address from the application configuration and opens it through the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Common.Applications;
using IPhoneRecovery.ApplicationSettings.Common.Applications.TxtFileGeneric;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;

namespace IPhoneRecovery.Core.Views
{
    public partial class ConnectingDeviceTroubleshootingDialogWindow : DialogCustomWindow, IConnectingDeviceTroubleshootingDialogWindow
    {
        IChangeSkinManager changeSkinManager;
        IApplicationConfigurationLoader applicationConfigurationLoader;
        IApplicationSettings applicationSettings;
        IApplicationCore applicationCore;
        IAnalyticsApi analyticsApi;
        private ILoggerFacade logger;

        public ConnectingDeviceTroubleshootingDialogWindow(IChangeSkinManager changeSkinManager, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IAnalyticsApi analyticsApi, ILoggerFacade logger, IApplicationCore applicationCore)
        {
            // This field is assigned before InitializeComponent because the root element's
            // Initialized event fires while the XAML loads, and its handler uses
            // changeSkinManager.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.applicationCore = applicationCore;
            this.analyticsApi = analyticsApi;
            this.logger = logger;

            // The title and iTunes text resources below are looked up in the dictionary merged
            // here.
            LanguagesManager.SetLanguageDictionary(this.Resources);

            
            ConnectingDeviceTroubleshootingDialogWindowMainTextTitlePart1.Text = (string)this.FindResource("ConnectingDeviceTroubleshootingDialogWindowMainTextTitlePart1");
            ConnectingDeviceTroubleshootingDialogWindowMainTextTitlePart2.Text = (string)this.FindResource("ConnectingDeviceTroubleshootingDialogWindowMainTextTitlePart2");
            ConnectingDeviceTroubleshootingDialogWindowInstallLatestITunesPart1.Text = (string)this.FindResource("ConnectingDeviceTroubleshootingDialogWindowInstallLatestITunesPart1");
            ConnectingDeviceTroubleshootingDialogWindowInstallLatestITunesPart2.Text = (string)this.FindResource("ConnectingDeviceTroubleshootingDialogWindowInstallLatestITunesPart2");
        }

        private void ConnectingDeviceTroubleshootingCustomDialogWindow_OnInitialized(object sender, EventArgs e)
        {
            this.changeSkinManager.AddSkinResource(ConnectingDeviceTroubleshootingCustomDialogWindow);
        }
        public bool? ShowDialog()
        {
            // Setting the shell window as owner ties the dialog to it; the shell view must be a
            // Window, or this cast throws.
            this.Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();

            return base.ShowDialog();
        }

        private void DownloadSw_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                var applicationConfigurationLoader = ServiceLocator.Current.GetInstance<IApplicationConfigurationLoader>();
                var applicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();

                // The address comes from the loaded configuration, not from the hyperlink's own
                // NavigateUri. BeginInvoke queues the open, so errors thrown inside it happen
                // later and are not caught by this try.
                this.Dispatcher.BeginInvoke((Action)(() => { HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().ITunesDownload); }));
            }
            catch (Exception)
            {

            }
        }
    }
}
