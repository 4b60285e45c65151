/*
 * Activation screen that checks a typed code, hands a valid code and its provider to the licence
 * window, and otherwise offers a free trial, a purchase link or exit. The injected licence window
 * drives the page changes through UpdateLicenseMode and ShowPageAccordingToState, and this view
 * only forwards the user's choices to it. Skin and language resources are applied during
 * construction, before the view is shown.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DeviceManagement.Utils;

using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Events;

using System;
using System.Windows;
using System.Windows.Controls;

namespace IPhoneRecovery.DeviceManagement.Views
{
    /// <summary>
    /// Interaction logic for TrialLicenseView.xaml
    /// </summary>
    public partial class TrialLicenseView : UserControl, ITrialLicenseView
    {
        private readonly IApplicationSettings applicationSettings;
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        private readonly ILoggerFacade logger;
        private string _filterRegexPattern = "[^a-zA-Z0-9]";
        private int MaxLength = 19;

        public TrialLicenseView(IDeviceLicenceManagementMainWindow deviceLicenceManagementMainWindow,
            IChangeSkinManager changeSkinManager,
            IApplicationSettings applicationSettings,
            IApplicationConfigurationLoader applicationConfigurationLoader,
            ILoggerFacade logger)
        {
            // Assigned before InitializeComponent because the Initialized handler, which uses this
            // field, can fire inside that call.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.deviceLicenceManagementMainWindow = deviceLicenceManagementMainWindow;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.logger = logger;
            LanguagesManager.SetLanguageDictionary(Resources);

            // Read after SetLanguageDictionary so the watermark text comes from the current
            // language.
            ActivationCodeTextBoxWatermark.Text = FindResource("CommonActivationCode") as string;
        }

        void TrialLicenseView_OnLoaded(object sender, RoutedEventArgs e)
        {
            ContentTextBlock.Text = FindResource("CommonPleaseEnterActivationCodeBelow") as string;
        }

        /// <summary>
        /// Enables Activate only while the text as typed passes the format and provider check; the
        /// provider found here is discarded, and the click handler trims and lowercases the code
        /// before checking it again.
        /// </summary>
        void ActivationCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string codeProvider = string.Empty;
            if (LicenseUtils.IsActivationCodeValidFromValidProvider(ActivationCodeTextBox.Text, out codeProvider))
            {
                ActivateButton.IsEnabled = true;                
            }
            else
            {
                ActivateButton.IsEnabled = false;
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not just this view.
            Application.Current.Shutdown();
        }

        void ActivateButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Normalised before validation, so the same trimmed, lowercase code is both checked
            // and passed on with its provider.
            string activationCode = ActivationCodeTextBox.Text.Trim().ToLower();
            string codeProvider = string.Empty;
            bool validFormat = LicenseUtils.IsActivationCodeValidFromValidProvider(activationCode, out codeProvider);
            if (validFormat)
            {
                deviceLicenceManagementMainWindow.UpdateLicenseMode(activationCode, codeProvider);
            }
            else
            {
                System.Windows.MessageBox.Show("Please ensure that you have entered the correct activation code.",
                    "Activation Code", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        void FreeTrialButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Leaves the choice of page to the licence window by passing the free-trial state.
            deviceLicenceManagementMainWindow.ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState.FreeTrialSelected);
        }

        void BuyNowButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button stays disabled only during the synchronous launch call; a failure to
                // queue is logged, while one raised inside the action is not caught here.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    BuyNowButton.IsEnabled = false;
                    Util.HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl);
                    BuyNowButton.IsEnabled = true;
                }));
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        private void TrialLicenseView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(TrialLicenseUserControl);
        }

        #region ITrialLicenseView Members

        /// <summary>
        /// Collapsed, so the free-trial button leaves no gap in the layout.
        /// </summary>
        public void HideFreeTrialButton()
        {
            FreeTrialButtonInTrialLicenseView.Visibility = Visibility.Collapsed;
        }

        #endregion
        
    }

}
