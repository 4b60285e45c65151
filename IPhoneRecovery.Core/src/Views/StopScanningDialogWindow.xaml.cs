/*
 * A confirmation dialog for stopping a scan. OK reports to analytics, asks the recovery worker
 * held by the regions service to cancel, and hides the dialog; Cancel only reports and hides.
 * Services are resolved from the static ServiceLocator when each handler runs.
 */
using System;
using System.Windows;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using MixModes.Synergy.VisualFramework.Windows;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for StopScanningDialogWindow.xaml
    /// </summary>
    public partial class StopScanningDialogWindow : DialogCustomWindow
    {
        public StopScanningDialogWindow()
        {
            InitializeComponent();
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            IAnalyticsApi analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
            analyticsApi.PublishButtonEvent("Stop scanning");
            IRegionsService regionsService = ServiceLocator.Current.GetInstance<IRegionsService>();
            // This is only a cancellation request: the dialog hides right away without waiting for
            // the worker to stop.
            regionsService.RecoveryBackgroundWorker.CancelAsync();
            Hide();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IAnalyticsApi analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
            analyticsApi.PublishButtonEvent("Stop scanning backup");
            Hide();
        }

        private void ScanningDialogWindowUserControlView_OnLoaded(object sender, EventArgs e)
        {
            IChangeSkinManager changeSkinManager = ServiceLocator.Current.GetInstance<IChangeSkinManager>();
            changeSkinManager.AddSkinResource(ScanningDialogWindowUserControlView);
        }

        /// <summary>
        /// Declared without override, so it hides the base method: only calls made through this
        /// class's type set the shell as Owner first. The cast throws if the resolved shell view is
        /// not a Window.
        /// </summary>
        public Boolean? ShowDialog()
        {
            Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            return base.ShowDialog();
        }
    }
}
