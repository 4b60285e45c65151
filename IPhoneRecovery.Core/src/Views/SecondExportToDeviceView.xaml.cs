/*
 * Shows the wizard's second page, which displays a connection token. Its buttons move the dialog
 * back to FirstStep or forward to SecondStepEnd through the injected IExportToDeviceMainWindow.
 * The main window's SecondStepBegin state resolves this view and passes it the token through
 * SetBottomConnectionTokenTextBlock.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for SecondExportToDeviceView.xaml
    /// </summary>
    public partial class SecondExportToDeviceView : UserControl, ISecondExportToDeviceView
    {
        private IExportToDeviceMainWindow exportToDeviceMainWindow;
        private IChangeSkinManager changeSkinManager;

        public SecondExportToDeviceView(IChangeSkinManager changeSkinManager, IExportToDeviceMainWindow exportToDeviceMainWindow)
        {
            this.changeSkinManager = changeSkinManager;
            this.InitializeComponent();
            this.exportToDeviceMainWindow = exportToDeviceMainWindow;
         }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opening the link is queued on the dispatcher, so this handler returns first, and
            // Handled is set inside the queued action after that return.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                HyperlinkUtils.ExecuteHyperlink(e.Uri.AbsoluteUri);
                e.Handled = true;
            }));
        }

        private void BackPage_Click(object sender, RoutedEventArgs e)
        {
            exportToDeviceMainWindow.ShowPageAccordingToState(ExportToDeviceGuiOperationState.FirstStep);
        }

        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            exportToDeviceMainWindow.ShowPageAccordingToState(ExportToDeviceGuiOperationState.SecondStepEnd);
        }

        private void SecondExportToDeviceView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(this.SecondExportToDeviceViewUserControl);
        }

        public void SetBottomConnectionTokenTextBlock(string token)
        {
            // A null token, which the main window passes when no token was generated, leaves the
            // text block empty.
            this.BottomConnectionTokenTextBlock.Text = token;
        }
    }
}
