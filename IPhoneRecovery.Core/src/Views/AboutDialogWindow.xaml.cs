using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for AboutDialogWindow.xaml
    /// </summary>
    public partial class AboutDialogWindow : DialogCustomWindow
    {
        public AboutDialogWindow()
        {
            InitializeComponent();
            // Loads the language dictionary into this window's resources; every FindResource call
            // in ShowDialog depends on it for the localized strings.
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        /// <summary>
        /// Hides the base ShowDialog, so every display rebuilds the text before the window opens.
        /// </summary>
        public bool? ShowDialog()
        {
            // The shell window owns the dialog, so the dialog stays above it.
            this.Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();

            var inlines = MainTextBlock.Inlines;

            // Cleared first, so showing the same instance again does not append a second copy of
            // the text.
            inlines.Clear();
            inlines.Add(new Run(FindResource("AboutDialogPoweredByTitle") as string));
            inlines.Add(new LineBreak());

            var applicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();

            inlines.Add(new Run(FindResource("CommonVersion") as string + ": ER211 " + applicationSettings.Version.ToString()));
            inlines.Add(new LineBreak());

            inlines.Add(new Run(FindResource("CommonStatus") as string + ": "));

            // Trial mode shows only the trial label; every other mode is shown as activated, in
            // red.
            if (applicationSettings.LicenseMode.Equals(LicenseMode.Trial))
            {
                inlines.Add(new Run(FindResource("CommonTrial") as string) { Foreground = Brushes.Red });
            }
            else
            {
                // The numeric value of the license mode enum member is used as the total license
                // count; in EnterpriseComm mode RegisteredDeviceCount.Value is read, so it must be
                // set in that mode.
                int licenseCount = (int)applicationSettings.LicenseMode;
                int? currentCount = applicationSettings.RegisteredDeviceCount;

                if (applicationSettings.LicenseMode.Equals(LicenseMode.EnterpriseComm))
                {
                    // Available licenses are the total minus the registered count: a mode value of
                    // 10 with 3 devices registered shows 7 licenses available.
                    inlines.Add(new Run(FindResource("CommonActivated") as string + " (" + applicationSettings.LicenseMode.ToString() + " - " + (licenseCount - currentCount.Value).ToString() + " licenses available" + ")") { Foreground = Brushes.Red });
                }
                else
                {
                    // Modes other than Trial and EnterpriseComm show the unlimited label instead
                    // of a count.
                    inlines.Add(new Run(FindResource("CommonActivated") as string + " (" + applicationSettings.LicenseMode.ToString() + " - " + FindResource("CommonUnlimited") as string + ")") { Foreground = Brushes.Red });
                }
            }

            inlines.Add(new LineBreak());
            inlines.Add(new LineBreak());

            inlines.Add(new Run(FindResource("AboutDialogMainTextPart1") as string));

            inlines.Add(new LineBreak());

            inlines.Add(new Run(FindResource("AboutDialogMainTextPart2") as string));

            inlines.Add(new LineBreak());
            inlines.Add(new LineBreak());

            inlines.Add(new Run(FindResource("AboutDialogSubmainTextPart1") as string));

            inlines.Add(new LineBreak());

            inlines.Add(new Run(FindResource("AboutDialogSubmainTextPart2") as string));

            inlines.Add(new LineBreak());
            inlines.Add(new LineBreak());

            Hyperlink hyperLinkForErLicenseSite = new Hyperlink(new Run("www.vendor-site.example")) { NavigateUri = new Uri("http://www.vendor-site.example") };
            // Both links share one handler, which opens the URI of the link that was clicked.
            hyperLinkForErLicenseSite.RequestNavigate += Hyperlink_RequestNavigate;

            Hyperlink hyperLinkForPartnerLicenseSite = new Hyperlink(new Run("www.partner-site.example")) { NavigateUri = new Uri("http://www.partner-site.example") };
            hyperLinkForPartnerLicenseSite.RequestNavigate += Hyperlink_RequestNavigate;

            inlines.Add(hyperLinkForErLicenseSite);
            inlines.Add(new LineBreak());
            inlines.Add(hyperLinkForPartnerLicenseSite);
            inlines.Add(new LineBreak());
            inlines.Add(new Run(FindResource("AboutDialogCopyrightText") as string));

            return base.ShowDialog();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opening is queued on the dispatcher instead of running inside the navigation event,
            // and goes through HyperlinkUtils with the absolute URI.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                HyperlinkUtils.ExecuteHyperlink(e.Uri.AbsoluteUri);
                e.Handled = true;
            }));
        }
    }
}
