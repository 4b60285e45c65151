/*
 * Shows a discount offer dialog owned by the shell window. ShowDialog re-enables the No button,
 * fills the percent-off text from the application configuration and publishes an analytics event.
 * If the modal show throws, it falls back to a modeless Show. Yes disables No and opens the
 * discounted purchase address from the configuration; No hides the dialog and shuts the
 * application down. A later single-click close checks whether No is disabled, which means Yes was
 * chosen, and if so asks the shell to activate or upgrade.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using MixModes.Synergy.VisualFramework.Windows;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.Core.Views
{
    public partial class DiscountDialogWindow : DialogCustomWindow, IDiscountDialogWindow
    {
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IAnalyticsApi analyticsApi;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        private readonly IApplicationSettings applicationSettings;

        #region Ctor

        public DiscountDialogWindow(
            IChangeSkinManager changeSkinManager,
            IAnalyticsApi analyticsApi,
            IApplicationConfigurationLoader applicationConfigurationLoader,
            IApplicationSettings applicationSettings)
        {
            // Set before InitializeComponent because the Initialized handler reads this field, and
            // that handler can run while the XAML loads.
            this.changeSkinManager = changeSkinManager;
            this.InitializeComponent();
            this.analyticsApi = analyticsApi;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;

            // The language dictionary is set on Resources before the FindResource lookups below,
            // which read their strings from these resources.
            LanguagesManager.SetLanguageDictionary(this.Resources);

            this.DiscountDialogWindowMainTextPart1.Text = (string) this.FindResource("DiscountDialogWindowMainTextPart1");
            this.DiscountDialogWindowMainTextPart2.Text = (string) this.FindResource("DiscountDialogWindowMainTextPart2");
            this.DiscountDialogWindowMainTextPart3.Text = (string) this.FindResource("DiscountDialogWindowMainTextPart3");
        }

        #endregion

        #region IDiscountDialogWindow Members

        public override void OnDialogCustomWindowCloseClick(object source, MouseButtonEventArgs args)
        {
            // Any ClickCount other than 1, such as the second click of a double-click, is ignored
            // and leaves the dialog open.
            if (args.ClickCount != 1)
            {
                return;
            }

            this.Hide();
            // In this code No is disabled only by YesButton_Click, so a close after Yes hands
            // control to the shell; a close without Yes only hides the dialog.
            if (this.NoButton.IsEnabled == false)
            {
                IShellView shellView = ServiceLocator.Current.GetInstance<IShellView>();
                shellView.ActivateOrUpgrade();
            }
        }

        public bool? ShowDialog()
        {
            // The shell view is cast to Window to become the owner; the cast throws if the shell
            // view is not a Window.
            this.Owner = (Window) ServiceLocator.Current.GetInstance<IShellView>();

            //1 - enable/disable the NO button
            this.NoButton.IsEnabled = true;

            // The resource string is a format pattern and the configured Discount fills its {0};
            // for example, a pattern "Get {0}% off" with Discount 20 gives "Get 20% off".
            this.GetDiscountTextBlock.Text = string.Format((string) this.FindResource("DiscountDialogWindowGetPercentOff"), this.applicationConfigurationLoader.getApplicationConfiguration().Discount);

            //2 - log analytics
            this.analyticsApi.PublishMessageEvent("Discount - displayed");

            //3 - try show the dialog
            try
            {
                // The return value comes from the modal loop and reflects how the dialog was
                // closed.
                return base.ShowDialog();
            } catch (Exception)
            {
                // On any exception the window is shown modeless and true is returned, so callers
                // cannot tell this case from a modal result of true.
                base.Show();
                return true;
            }
        }

        #endregion

        #region Helpers

        private void DiscountDialogWindowUserControl_Initialized(object sender, EventArgs e)
        {
            this.changeSkinManager.AddSkinResource(this.DiscountDialogWindowUserControl);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link opens through HyperlinkUtils on a later dispatcher pass, not inside the
            // navigation event itself.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                HyperlinkUtils.ExecuteHyperlink(e.Uri.AbsoluteUri);
                e.Handled = true;
            }));
        }

        #endregion

        #region GUI Events

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            this.analyticsApi.PublishButtonEvent("Discount - No");
            // No ends the whole application, not only this dialog.
            Application.Current.Shutdown();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabling No records that Yes was chosen; the close handler reads this flag.
            this.NoButton.IsEnabled = false;
            this.analyticsApi.PublishButtonEvent("Discount - Yes");

            Dispatcher.BeginInvoke((Action) (() =>
            {
                // The purchase address is read from the configuration at click time, not when the
                // dialog opens.
                string url = this.applicationConfigurationLoader.getApplicationConfiguration().FamDiscountedBuyUrl;
                HyperlinkUtils.ExecuteHyperlink(url);
            }));
        }

        #endregion
    }
}
