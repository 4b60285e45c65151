/*
 * Shows a modal confirmation dialog which, when confirmed, returns the main shell to its starting
 * choice of recovery source. The constructor resolves the region manager and two views once
 * through the service locator. It then merges the language resources and fills the two localized
 * text blocks. OkButton_Click clears the header, the scan report button and the last-shown-screen
 * marker, puts the buttons panel and the blank screen into their regions, and takes the search box
 * out before hiding. Cancel only hides, and the Loaded handler applies the current skin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;
using System.Threading;

namespace IPhoneRecovery.Core.Views
{
    public partial class BackRecoverFromBackupDialogWindow : DialogCustomWindow, IBackRecoverFromBackupDialogWindow
    {
        /// <summary>
        /// Resolved once here; OkButton_Click reads three named regions from it.
        /// </summary>
        readonly IRegionManager regionManager;

        readonly IRecoveryFromButtonsPanelControlView recoveryFromButtonsPanelView;
        readonly IBlankScreenControlView blankScreenControlView;

        public BackRecoverFromBackupDialogWindow()
        {
            this.InitializeComponent();

            this.regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            // The view comes through the view model's View property, so the instance activated
            // later is the one that view model drives.
            this.recoveryFromButtonsPanelView = ServiceLocator.Current.GetInstance<IRecoveryFromButtonsPanelControlViewModel>().View;
            this.blankScreenControlView = ServiceLocator.Current.GetInstance<IBlankScreenControlView>();

            // This must run before the FindResource calls below, because those keys come from the
            // merged language dictionary.
            LanguagesManager.SetLanguageDictionary(this.Resources);

            BackRecoverFromBackupDialogWindowMainTextPart1.Text = (string)this.FindResource("BackRecoverFromBackupDialogWindowMainTextPart1");
            BackRecoverFromBackupDialogWindowMainTextPart2.Text = (string)this.FindResource("BackRecoverFromBackupDialogWindowMainTextPart2");
        }

        public bool? ShowDialog()
        {
            // The instance behind IShellView must be a Window, or this cast throws; the owner is
            // set on each show so the dialog opens over the shell.
            this.Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();

            return base.ShowDialog();
        }
        

        public void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
            analyticsApi.PublishButtonEvent("Back to recovery from backups");

            var shellPresenter = ServiceLocator.Current.GetInstance<IShellPresenter>();

            shellPresenter.SelectedDeviceOrBackupNameHeaderTitleText = string.Empty;
            shellPresenter.View.HideScanReportButton();

            var connectedDeviceProvider = ServiceLocator.Current.GetInstance<IConnectedDeviceProvider>();
            // An empty marker means no screen counts as last displayed after going back.
            connectedDeviceProvider.latestDisplayedScreen = string.Empty;

            recoveryFromButtonsPanelView.IsRecoveryFromDeviceSelected = false;


            var topContentRegion = regionManager.Regions["TopContentRegion"];
            topContentRegion.Activate(recoveryFromButtonsPanelView);

            var mainCenterContentRegion = regionManager.Regions["MainCenterContentRegion"];
            // Views in this region are keyed by the interface type's full name, the same key that
            // Add uses below.
            var foundBlankScreenControlView = mainCenterContentRegion.GetView(typeof(IBlankScreenControlView).ToString());
            if (foundBlankScreenControlView != null)
            {
                // The view is activated only if it is not already active, so an active view is
                // left as it is.
                if (!mainCenterContentRegion.ActiveViews.Contains(foundBlankScreenControlView))
                {
                    mainCenterContentRegion.Activate(foundBlankScreenControlView);
                }
            }
            else
            {
                // If nothing is registered under the key, the instance resolved in the constructor
                // is added and activated.
                foundBlankScreenControlView = blankScreenControlView;
                mainCenterContentRegion.Add(foundBlankScreenControlView, typeof(IBlankScreenControlView).ToString());
                mainCenterContentRegion.Activate(foundBlankScreenControlView);
            }

            IRegion searchRegion = regionManager.Regions["SearchRegion"];
            var searchTextBoxControlView = ServiceLocator.Current.GetInstance<ISearchTextBoxControlView>();
            // The check looks for any view under the search box key, but it deactivates the
            // instance the locator returns.
            if (searchRegion.GetView(typeof(ISearchTextBoxControlView).ToString()) != null)
            {
                searchRegion.Deactivate(searchTextBoxControlView);
            }
            // The UI thread is blocked for half a second before the dialog hides.
            Thread.Sleep(500);

            // Hide rather than Close keeps this window object usable for a later ShowDialog.
            this.Hide();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void BackRecoverFromBackupDialogCustomWindow_OnLoaded(object sender, EventArgs e)
        {
            IChangeSkinManager changeSkinManager = ServiceLocator.Current.GetInstance<IChangeSkinManager>();
            changeSkinManager.AddSkinResource(BackRecoverFromBackupDialogCustomWindow);
        }
    }
}
