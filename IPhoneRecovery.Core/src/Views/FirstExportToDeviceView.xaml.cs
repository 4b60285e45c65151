/*
 * Shows the first page of the export-to-device flow, which asks the user to install a store app on
 * the device. The constructor loads localized strings and builds the top text block from three
 * resource parts, with the middle part as a hyperlink. Next asks the shared export main window to
 * show the page for a fixed state. Skin resources are registered when the control finishes
 * initializing.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace IPhoneRecovery.Core.Views
{
    public partial class FirstExportToDeviceView : UserControl, IFirstExportToDeviceView
    {
        private IExportToDeviceMainWindow exportToDeviceMainWindow;
        private readonly IChangeSkinManager changeSkinManager;

        public FirstExportToDeviceView(IChangeSkinManager changeSkinManager, IExportToDeviceMainWindow exportToDeviceMainWindow)
        {
            // Assigned before InitializeComponent because the Initialized handler uses it, and
            // that handler can run while the XAML loads.
            this.changeSkinManager = changeSkinManager;
            this.InitializeComponent();
            this.exportToDeviceMainWindow = exportToDeviceMainWindow;

            // Must run before the FindResource calls below and before InitializeText, which also
            // read these resources.
            LanguagesManager.SetLanguageDictionary(Resources);

            this.FirstExportToDeviceViewOnceYouHaveInstalledRestorePleaseClickNextPart1.Text = (string)this.FindResource("FirstExportToDeviceViewOnceYouHaveInstalledRestorePleaseClickNextPart1");
            this.FirstExportToDeviceViewOnceYouHaveInstalledRestorePleaseClickNextPart2.Text = (string)this.FindResource("FirstExportToDeviceViewOnceYouHaveInstalledRestorePleaseClickNextPart2");
            this.InitializeText();
        }

        private void InitializeText()
        {
            var inlines = this.TopTextBlock.Inlines;
            // Cleared first so the built text replaces any inline content defined in XAML instead
            // of adding to it.
            inlines.Clear();

            // The result is part 1, a line break, part 2 as the link text, then part 3 as plain
            // text.
            inlines.Add(new Run((string)this.FindResource("FirstExportToDeviceViewPleaseGoToTheAppStoreOnYourDeviceAndFindRestoreAppPart1")));
            inlines.Add(new LineBreak());
            var runContent = new Run((string)this.FindResource("FirstExportToDeviceViewPleaseGoToTheAppStoreOnYourDeviceAndFindRestoreAppPart2"));
            var hyperlink = new Hyperlink(runContent)
            {
                NavigateUri = new Uri("https://itunes.apple.com/gb/app/restore/id910568421?mt=8")
            };
            // A Hyperlink inside a plain TextBlock is not in a navigation host, so it does not
            // navigate on its own; this handler opens the link instead.
            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            inlines.Add(hyperlink);
            // A string added to Inlines is wrapped in a Run.
            inlines.Add((string)this.FindResource("FirstExportToDeviceViewPleaseGoToTheAppStoreOnYourDeviceAndFindRestoreAppPart3"));
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                HyperlinkUtils.ExecuteHyperlink(e.Uri.AbsoluteUri);
                e.Handled = true;
            }));
        }

        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            // The main window chooses the next page from this state value.
            exportToDeviceMainWindow.ShowPageAccordingToState(ExportToDeviceGuiOperationState.ExportMessagesAndNotesClickedOrRecoverClickedAndNoUnitySocketFileFound);
        }

        private void FirstExportToDeviceView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(this.FirstExportToDeviceViewUserControl);
        }
    }
}
