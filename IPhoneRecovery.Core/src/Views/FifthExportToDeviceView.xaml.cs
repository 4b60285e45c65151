/*
 * A feedback screen shown after exporting to a device. A caller switches it between three layouts
 * with the public Set...Layout methods, each of which sets the same five elements. Closing
 * publishes the chosen rating to analytics and hides the injected export window. The support
 * button and the share images each queue a dispatcher callback that opens an address through
 * HyperlinkUtils. The support address is read from application configuration, and the mail body
 * comes from a resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Util;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using System.Resources;
using IPhoneRecovery.Infrastructure.Services;
using Microsoft.Practices.ServiceLocation;
using System.Windows.Threading;


namespace IPhoneRecovery.Core.Views
{
    public partial class FifthExportToDeviceView : UserControl, IFifthExportToDeviceView
    {
        private readonly IExportToDeviceMainWindow exportToDeviceMainWindow;
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IAnalyticsApi analyticsApi;



        public Dispatcher CurrentDispatcher { get; set; }

        /// <summary>
        /// The skin manager is stored before InitializeComponent because an Initialized handler in
        /// markup can run during that call and reads it. The language dictionary is set on
        /// Resources after the markup has loaded, and the mail handler's FindResource searches it
        /// later.
        /// </summary>
        public FifthExportToDeviceView(IChangeSkinManager changeSkinManager, IExportToDeviceMainWindow exportToDeviceMainWindow, IAnalyticsApi analyticsApi)
        {
            this.changeSkinManager = changeSkinManager;
            this.analyticsApi = analyticsApi;
            InitializeComponent();
            LanguagesManager.SetLanguageDictionary(this.Resources);
            this.exportToDeviceMainWindow = exportToDeviceMainWindow;
        }

        /// <summary>
        /// Typed view over DataContext. The getter uses as, so it yields null when DataContext is
        /// unset or holds another type. The setter replaces DataContext, which affects bindings
        /// that rely on the inherited DataContext.
        /// </summary>
        public IFourthExportToDeviceViewModel Model
        {
            get
            {
                return DataContext as IFourthExportToDeviceViewModel;
            }
            set
            {
                DataContext = value;
            }

        }

        /// <summary>
        /// Services are resolved through the static ServiceLocator at click time. The try covers
        /// only resolving and queuing; getApplicationConfiguration and ExecuteHyperlink run later
        /// in the dispatcher callback, outside it.
        /// </summary>
        private void SupportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var applicationConfigurationLoader = ServiceLocator.Current.GetInstance<IApplicationConfigurationLoader>();
                var applicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();
                Dispatcher.BeginInvoke(new Action(() =>
                                                      {
                                                          HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().SupportUrl);
                                                      }));
            }
            catch (Exception)
            {
                
                
            }
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Rating is an element named in markup, and its Value at the moment of closing is what
            // gets recorded, before the window is hidden.
            analyticsApi.PublishRatingEvent("Rating - Export to device", Rating.Value);
            exportToDeviceMainWindow.Hide();
        }
        #region Private methods

        private void FourthExportToDeviceView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(FifthExportToDeviceViewUserControl);
        }
        #endregion
        #region Public methods

        public void SetNotRatedLayout()
        {
            // Not rated: everything is turned off. The share grid is Hidden rather than Collapsed,
            // so it still reserves its layout space while the others take none.
            ShareSocialGrid.Visibility = Visibility.Hidden;
            ButtonsGrid.Visibility = Visibility.Collapsed;
            SupportButton.Visibility = Visibility.Collapsed;
            ThankYouTextBlock.Visibility = Visibility.Collapsed;
            CloseButton.Visibility = Visibility.Collapsed;
        }

        public void SetLowRatingLayout()
        {
            // Low rating: the support button is offered and the share grid stays Hidden.
            ShareSocialGrid.Visibility = Visibility.Hidden;
            ButtonsGrid.Visibility = Visibility.Visible;
            SupportButton.Visibility = Visibility.Visible;
            ThankYouTextBlock.Visibility = Visibility.Visible;
            CloseButton.Visibility = Visibility.Visible;
        }

        public void SetHighRatingLayout()
        {
            // High rating: the reverse of the low-rating case for the share grid and the support
            // button.
            ShareSocialGrid.Visibility = Visibility.Visible;
            ButtonsGrid.Visibility = Visibility.Visible;
            SupportButton.Visibility = Visibility.Collapsed;
            ThankYouTextBlock.Visibility = Visibility.Visible;
            CloseButton.Visibility = Visibility.Visible;
        }

        private void FacebookImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Disabling and re-enabling happen within one dispatcher callback, so the
                    // image is disabled only while ExecuteHyperlink runs. The same pattern repeats
                    // in the three handlers below.
                    FacebookImage.IsEnabled = false;
                    HyperlinkUtils.ExecuteHyperlink("http://www.facebook.com/sharer.php?u=http://www.vendor.example");
                    FacebookImage.IsEnabled = true;
                }));
            }
            catch { }
        }

        private void GooglePlusImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    GooglePlusImage.IsEnabled = false;
                    HyperlinkUtils.ExecuteHyperlink("https://plus.google.com/share?url=http://www.vendor.example");
                    GooglePlusImage.IsEnabled = true;
                }));
            }
            catch { }
        }

        private void TwitterImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke((Action)(() =>
                    {
                        TwitterImage.IsEnabled = false;
                        HyperlinkUtils.ExecuteHyperlink("https://twitter.com/intent/tweet?text=Check%20out%20the%20SmartPhone%20Recovery%20PRO&url=http://www.vendor.example");
                        TwitterImage.IsEnabled = true;
                    }));
            }
            catch { }
        }

        private void MailImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    MailImage.IsEnabled = false;
                    // FindResource throws if the key is absent from this element's resources and
                    // its ancestors. The body is appended to the mailto address exactly as stored.
                    var mailBody = (string)FindResource("FifthExportToDeviceViewMailBody");
                    HyperlinkUtils.ExecuteHyperlink("mailto:?subject=SmartPhone Recovery PRO&body=" + mailBody);
                    MailImage.IsEnabled = true;
                }));
            }
            catch { }
        }
        #endregion
    }

}
