using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using MixModes.Synergy.VisualFramework.Windows;
using IPhoneRecovery.Infrastructure.ViewModels;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for BackRecoverFromDeviceDialogWindow.xaml
    /// </summary>
    public partial class BackRecoverFromDeviceDialogWindow : DialogCustomWindow, IBackRecoverFromDeviceDialogWindow
    {
        private readonly IRegionManager regionManager;
        private readonly IRecoveryFromButtonsPanelControlView recoveryFromButtonsPanelView;
        private readonly IBlankScreenControlView blankScreenControlView;

        public BackRecoverFromDeviceDialogWindow()
        {
            InitializeComponent();
            regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // Resolved once per dialog, so every OK click reuses these same view instances.
            recoveryFromButtonsPanelView = ServiceLocator.Current.GetInstance<IRecoveryFromButtonsPanelControlViewModel>().View;
            blankScreenControlView = ServiceLocator.Current.GetInstance<IBlankScreenControlView>();

            //its needed to load current language main text for this message box
            LanguagesManager.SetLanguageDictionary(Resources);
            // Must run after SetLanguageDictionary so the current language's strings are found;
            // the text is read once here and a missing key throws.
            BackRecoverFromDeviceDialogWindowMainTextPart1.Text = (String)this.FindResource("BackRecoverFromDeviceDialogWindowMainTextPart1");
            BackRecoverFromDeviceDialogWindowMainTextPart2.Text = (String)this.FindResource("BackRecoverFromDeviceDialogWindowMainTextPart2");
        }

        /// <summary>
        /// Hides the base ShowDialog rather than overriding it, so the shell owner is set only when
        /// the call goes through this type.
        /// </summary>
        public new bool? ShowDialog()
        {
            Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            return base.ShowDialog();
        }

        public void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var analytics = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
            analytics.PublishButtonEvent("Back to recovery from device");

            var shellPresenter = ServiceLocator.Current.GetInstance<IShellPresenter>();

            shellPresenter.SelectedDeviceOrBackupNameHeaderTitleText = String.Empty;

            shellPresenter.View.HideScanReportButton();

            var connectedDevicesProvider = ServiceLocator.Current.GetInstance<IConnectedDeviceProvider>();
            
            connectedDevicesProvider.latestDisplayedScreen = String.Empty;

            //if top region also is composed and user control (i mean its not lazy loaded)
            recoveryFromButtonsPanelView.IsRecoveryFromDeviceSelected = true;

            //replace top panel control view (with back to device view) with the initial one (with two buttons)
            var topRegion = regionManager.Regions["TopContentRegion"];
            topRegion.Activate(recoveryFromButtonsPanelView);

            //replace center control region with logo as it was before showing table of content of database and all database's items
            var mainCenterContentRegion = regionManager.Regions["MainCenterContentRegion"];
            // Views are keyed by the interface's full type name; this lookup and the Add below
            // must use the same key.
            var blankScreenRegion = mainCenterContentRegion.GetView(typeof(IBlankScreenControlView).ToString());
            if (blankScreenRegion != null)
            {
                // Activates only when not already active.
                if (!mainCenterContentRegion.ActiveViews.Contains(blankScreenRegion))
                {
                    //or activate if its already cached
                    mainCenterContentRegion.Activate(blankScreenRegion);
                }
            }
            else
            {
                blankScreenRegion = blankScreenControlView;
                // Registers the shared blank screen instance so later lookups find it cached.
                mainCenterContentRegion.Add(blankScreenRegion, typeof(IBlankScreenControlView).ToString());
                mainCenterContentRegion.Activate(blankScreenRegion);
            }

            //remove search box
            var searchRegion = regionManager.Regions["SearchRegion"];
            var uiElement = ServiceLocator.Current.GetInstance<ISearchTextBoxControlView>();
            // Deactivates only when a search box is registered under that name.
            if (searchRegion.GetView(typeof(ISearchTextBoxControlView).ToString()) != null)
            {
                searchRegion.Deactivate(uiElement);
            }

            // Blocks the UI thread for 500 ms before hiding, so nothing repaints during the pause.
            System.Threading.Thread.Sleep(500);
            // Neither handler sets DialogResult; hiding ends the modal ShowDialog call with the
            // same result for OK and Cancel.
            Hide();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }


        /// <summary>
        /// Occurs when this object is initialized and added to object tree.
        /// </summary>
        private void ScanningDialogWindowUserControlView_OnLoaded(object sender, EventArgs e)
        {
            //its needs to add skin resource to current view
            var changeSkinManager = ServiceLocator.Current.GetInstance<IChangeSkinManager>();

            //recursively find all UI-elements which have Content property and call AddSkinResource for each of them
            changeSkinManager.AddSkinResource(ScanningDialogWindowUserControlView);
        }
    }
}
