/*
 * Code-behind for a modal scan-report dialog whose message text and purchase button depend on the
 * license mode. Model must be set before ShowDialog is called, because ShowDialog reads its
 * ReportInfos. ShowDialog makes the shell window the owner, publishes the report infos to
 * analytics, rebuilds the message from localized resources, and shows the window modally, falling
 * back to a modeless show if that throws. The purchase button opens a buy address chosen by
 * license mode, hides the dialog, and calls the shell's ActivateOrUpgrade. The continue button
 * only hides the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Models.ReportInfo;
using IPhoneRecovery.Util;
using MixModes.Synergy.VisualFramework.Windows;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for ScanReportDialogWindow.xaml
    /// </summary>
    public partial class ScanReportDialogWindow : DialogCustomWindow, IScanReportDialogWindowView
    {
        #region Constructors

        private IChangeSkinManager changeSkinManager;

        private readonly IAnalyticsApi analyticsApi;

        private readonly IApplicationSettings applicationSettings;

        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;

        /// <summary>
        /// Creates a new instance of <see cref="ScanReportDialogWindow"/>.
        /// </summary>
        public ScanReportDialogWindow(IChangeSkinManager changeSkinManager, IAnalyticsApi analyticsApi, IApplicationSettings applicationSettings,
            IApplicationConfigurationLoader applicationConfigurationLoader)
        {
            // Stored before InitializeComponent so the Initialized handler wired in the XAML can
            // use it while the markup loads.
            this.changeSkinManager = changeSkinManager;

            this.analyticsApi = analyticsApi;

            InitializeComponent();

            this.applicationSettings = applicationSettings;

            this.applicationConfigurationLoader = applicationConfigurationLoader;

            // Merged here so that the FindResource calls in ShowDialog can find the localized
            // labels and descriptions.
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Gets and sets the <see cref="IScanReportDialogWindowViewModel"/>.
        /// </summary>
        new public IScanReportDialogWindowViewModel Model
        {
            get
            {
                // Returns null if DataContext is not this view model type. In that case ShowDialog
                // fails when it reads Model.ReportInfos.
                return DataContext as IScanReportDialogWindowViewModel;
            }

            set
            {
                DataContext = value;
            }
        }

        #endregion

        #region Event Handler

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden rather than closed. A closed WPF window cannot be shown again,
            // and ShowDialog expects to reuse this one.
            Hide();
        }

        private void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This handler uses an analytics instance resolved from the global service
                // locator, and the local variable hides the injected field of the same name.
                IPhoneRecovery.Infrastructure.Services.IAnalyticsApi analyticsApi = ServiceLocator.Current.GetInstance<IPhoneRecovery.Infrastructure.Services.IAnalyticsApi>();
                // The family buy address is the default. Only EntDiscountedTry switches to the
                // enterprise discounted address, so Free or any other non-Full mode still opens
                // FamBuyUrl.
                var purchaseLinkUrl = applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl;

                if( applicationSettings.LicenseMode.Equals(LicenseMode.EntDiscountedTry))
                {
                    purchaseLinkUrl = applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl;

                    analyticsApi.PublishButtonEvent("Buy now - enterprise");
                }
                else
                {
                    analyticsApi.PublishButtonEvent("Buy now - family");
                }

                // Queued on the dispatcher, so this runs after the handler returns, which is after
                // Hide and ActivateOrUpgrade. The button is disabled only while the link is being
                // opened inside this queued call.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    PurchaseButton.IsEnabled = false;
                    HyperlinkUtils.ExecuteHyperlink(purchaseLinkUrl);
                    PurchaseButton.IsEnabled = true;
                }));

                this.Hide();

                IShellView shellView = ServiceLocator.Current.GetInstance<IShellView>(); // shell window must exists, as data is loaded from it.
                shellView.ActivateOrUpgrade();
            }
            catch (Exception) { }

        }
        #endregion

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Registers the dialog's root element with the skin manager so the active skin applies
            // to it.
            changeSkinManager.AddSkinResource(this.ScanReportCustomDialogWindow);
        }

        #region implementation of Custom Dialog Window methods

        new public bool? ShowDialog()
        {
            IShellView shellView = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IShellView>(); // shell window must exists, as data is loaded from it.

            // The cast assumes the shell view is a Window. If it is not, InvalidCastException is
            // thrown before anything is shown.
            this.Owner = (Window)shellView;

            // A new list is built from the report infos, so later changes to the model's
            // collection do not alter the list passed to analytics. The items themselves are
            // shared.
            analyticsApi.PublishReportInfosEvent(new List<ReportInfo>(Model.ReportInfos));

            // The inlines are cleared because the window is hidden and shown again. Without
            // clearing, each showing would append a second copy of the message.
            InlineCollection inlines = MainTextBlock.Inlines;
            inlines.Clear();

            // In Full mode the button is hidden and the message stays empty. Every other mode
            // shows the button: Free is handled first, and all remaining modes get the buy label
            // and buy text.
            if (!(applicationSettings.LicenseMode.Equals(LicenseMode.Full)))
            {
                PurchaseButton.Visibility = Visibility.Visible;

                if (applicationSettings.LicenseMode.Equals(LicenseMode.Free))
                {
                    if (applicationSettings.AppProductType.Equals(AppProductType.MobileTrans))
                    {
                        // For Free mode with the product type tested here, the button is hidden
                        // and no description is added. The only inline left is the final period.
                        PurchaseButton.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        // In Free mode the message reads Part1, then a line break, then Part2
                        // followed by a space, then Part3 in red.
                        PurchaseButton.Content = (string)FindResource("ScanReportDialogWindowUpgradeButtonLabel");

                        // app build type
                        if (applicationSettings.AppBuildType.Equals(ApplicationSettings.Licence.AppBuildType.Personal))
                        {
                            inlines.Add(new Run((string)FindResource("ScanReportDialogWindowUpgradeButtonDescriptionPart1")));
                        }
                        else
                        {
                            inlines.Add(new Run((string)FindResource("ScanReportDialogWindowUpgradeButtonDescriptionPart1")));
                        }

                        inlines.Add(new LineBreak());

                        inlines.Add(new Run((string)FindResource("ScanReportDialogWindowUpgradeButtonDescriptionPart2") + " "));
                        inlines.Add(new Run((string)FindResource("ScanReportDialogWindowUpgradeButtonDescriptionPart3")) { Foreground = Brushes.Red });
                    }
                }
                else
                {
                    // For non-Free trial modes, the Personal build uses the ForTrialViewAllData
                    // text as the first part, and every other build uses the plain Part1.
                    PurchaseButton.Content = (string)FindResource("ScanReportDialogWindowBuyButtonLabel");

                    // app build type
                    if (applicationSettings.AppBuildType.Equals(ApplicationSettings.Licence.AppBuildType.Personal))
                    {
                        inlines.Add(new Run((string)FindResource("ScanReportDialogWindowBuyButtonDescriptionPart1ForTrialViewAllData")));
                    }
                    else
                    {
                        inlines.Add(new Run((string)FindResource("ScanReportDialogWindowBuyButtonDescriptionPart1")));
                    }

                    inlines.Add(new LineBreak());

                    inlines.Add(new Run((string)FindResource("ScanReportDialogWindowBuyButtonDescriptionPart2") + " "));
                    inlines.Add(new Run((string)FindResource("ScanReportDialogWindowBuyButtonDescriptionPart3")) { Foreground = Brushes.Red });
                }

                // This period ends the message in every non-Full case, including the Free case
                // where the button is hidden.
                inlines.Add(new Run("."));
            }
            else
            {
                PurchaseButton.Visibility = Visibility.Hidden;
            }

            try
            {
                bool? result = base.ShowDialog();

                return result;
            }
            catch (Exception)
            {
                // If the modal show throws, the window is shown modelessly, which returns
                // immediately, and true is returned as the result.
                base.Show();
                return (bool?)true;
            }
        }
        #endregion

        #region Implementation interface IScanReportDialogWindowView
        void IScanReportDialogWindowView.Hide()
        {
            // Routes the interface's Hide to the window's own Hide, so callers holding only the
            // interface can dismiss the dialog without closing it.
            base.Hide();
        }
        #endregion
    }
}
