/*
 * Modal dialog that asks for a rating after an export to the computer, then offers support or
 * sharing links. The caller uses ShowDialog, which parents the dialog to the shell window taken
 * from the service locator, and one of the three layout methods decides which controls show for
 * the current rating state. Closing publishes the rating to analytics and hides the window. Each
 * link handler queues its launch on the dispatcher.
 */
using System;

namespace IPhoneRecovery.Core.Views
{
    public partial class RateExportExperienceWindow : MixModes.Synergy.VisualFramework.Windows.DialogCustomWindow, IPhoneRecovery.Infrastructure.Views.IRateExportExperienceWindow
    {
        private readonly IPhoneRecovery.ApplicationSettings.Common.IChangeSkinManager changeSkinManager;
        private readonly IPhoneRecovery.Infrastructure.Services.IAnalyticsApi analyticsApi;

        public RateExportExperienceWindow(IPhoneRecovery.ApplicationSettings.Common.IChangeSkinManager changeSkinManager, IPhoneRecovery.Infrastructure.Services.IAnalyticsApi analyticsApi) 
        {
            // Assigned before InitializeComponent because the Initialized handlers wired in the
            // markup can run inside that call and use this field.
            this.changeSkinManager = changeSkinManager;
            this.analyticsApi = analyticsApi;
            InitializeComponent();
            // Applies the language dictionary to this window's resources so later lookups, such as
            // the mail body, resolve to the current language.
            IPhoneRecovery.ApplicationSettings.Common.LanguagesManager.SetLanguageDictionary(Resources);
        }

        /// <summary>
        /// Hides rather than overrides Window.ShowDialog, so a call through a plain Window
        /// reference skips setting the owner; the cast throws if the registered shell view is not a
        /// Window.
        /// </summary>
        public bool? ShowDialog()
        {
            Owner = (System.Windows.Window)Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IPhoneRecovery.Infrastructure.Views.IShellView>();

            return base.ShowDialog();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(RateExportExperienceDialogCustomWindow);
        }

        /// <summary>
        /// Resolves the configuration loader from the service locator and opens its support address
        /// on the dispatcher; the try covers resolving and queuing, not errors raised later inside
        /// the queued action.
        /// </summary>
        void SupportButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var applicationConfigurationLoader =
                Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance
                    <IPhoneRecovery.ApplicationSettings.Common.IApplicationConfigurationLoader>();

                var applicationSettings = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance
                    <IPhoneRecovery.ApplicationSettings.Common.IApplicationSettings>();

                Dispatcher.BeginInvoke(new Action(() => IPhoneRecovery.Util.HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().SupportUrl)));

            }
            catch (Exception ex)
            {

            }
        }

        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sends Rating.Value under a fixed event name, then hides the window instead of
            // closing it, so the same instance can be shown again.
            analyticsApi.PublishRatingEvent("Rating - Export to computer", Rating.Value);
            RateExportExperienceDialogCustomWindow.Hide();
        }

        private void FourthExportToDeviceView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(RateExportExperienceDialogCustomWindow);
        }

        /// <summary>
        /// Before a rating: the share grid is Hidden, so it keeps its layout space, while the
        /// buttons, support link, thank-you text and close button are Collapsed and take no space.
        /// </summary>
        public void SetNotRatedLayout()
        {
            ShareSocialGrid.Visibility = System.Windows.Visibility.Hidden;
            ButtonsGrid.Visibility = System.Windows.Visibility.Collapsed;
            SupportButton.Visibility = System.Windows.Visibility.Collapsed;
            ThankYouTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            CloseButton.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Low rating: shows support, thanks and close, and keeps the share grid hidden.
        /// </summary>
        public void SetLowRatingLayout()
        {
            ShareSocialGrid.Visibility = System.Windows.Visibility.Hidden;
            ButtonsGrid.Visibility = System.Windows.Visibility.Visible;
            SupportButton.Visibility = System.Windows.Visibility.Visible;
            ThankYouTextBlock.Visibility = System.Windows.Visibility.Visible;
            CloseButton.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// High rating: swaps the support button for the share grid; every other element matches
        /// the low-rating layout.
        /// </summary>
        public void SetHighRatingLayout()
        {
            ShareSocialGrid.Visibility = System.Windows.Visibility.Visible;
            ButtonsGrid.Visibility = System.Windows.Visibility.Visible;
            SupportButton.Visibility = System.Windows.Visibility.Collapsed;
            ThankYouTextBlock.Visibility = System.Windows.Visibility.Visible;
            CloseButton.Visibility = System.Windows.Visibility.Visible;
        }

        private void FacebookImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The image is disabled only while ExecuteHyperlink runs inside this dispatcher
                // call and is enabled again right after; the same pattern repeats for each share
                // image below.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    FacebookImage.IsEnabled = false;
                    IPhoneRecovery.Util.HyperlinkUtils.ExecuteHyperlink("http://www.facebook.com/sharer.php?u=http://www.vendor-site.example");
                    FacebookImage.IsEnabled = true;
                }));
            }
            catch
            {
            }
        }

        private void GooglePlusImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    GooglePlusImage.IsEnabled = false;
                    IPhoneRecovery.Util.HyperlinkUtils.ExecuteHyperlink("https://plus.google.com/share?url=http://www.vendor-site.example");
                    GooglePlusImage.IsEnabled = true;
                }));
            }
            catch
            {
            }
        }

        private void TwitterImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    TwitterImage.IsEnabled = false;
                    IPhoneRecovery.Util.HyperlinkUtils.ExecuteHyperlink("https://twitter.com/intent/tweet?text=Check%20out%20the%20SmartPhone%20Recovery%20PRO&url=http://www.vendor-site.example");
                    TwitterImage.IsEnabled = true;
                }));
            }
            catch
            {
            }
        }

        private void MailImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    MailImage.IsEnabled = false;
                    // The body comes from the language resources; if that resource is not a
                    // string, as yields null and the body is left empty.
                    string body = FindResource("FifthExportToDeviceViewMailBody") as string;
                    IPhoneRecovery.Util.HyperlinkUtils.ExecuteHyperlink("mailto:?subject=SmartPhone Recovery PRO&body=" + body);
                    MailImage.IsEnabled = true;
                }));
            }
            catch
            {
            }
        }
    }
}
