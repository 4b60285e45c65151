/*
 * Code-behind for two tiles that switch between recovering from a connected device and recovering
 * from a backup. Picking the device tile swaps the selected and unselected styles and starts
 * device searching over again. Picking the backup tile stops searching and shows the choose-backup
 * view in MainCenterContentRegion, creating and adding it through the service locator on first
 * use. connectedDeviceProvider.latestDisplayedScreen records which screen was last shown.
 * IsRecoveryFromDeviceSelected starts true and is replayed on Loaded. The two public Activate
 * methods let other code pick a tile without a click.
 */
using Microsoft.Practices.ServiceLocation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Services;
using Microsoft.Practices.Composite.Regions;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.ApplicationSettings;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for RecoveryFromButtonsPanelControlView.xaml
    /// </summary>
    public partial class RecoveryFromButtonsPanelControlView : UserControl, IRecoveryFromButtonsPanelControlView
    {
        private IServiceLocator serviceLocator;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IConnectedDeviceProvider connectedDeviceProvider;
        private IRegionManager regionManager;
        private readonly IAnalyticsApi analyticsApi;

        public RecoveryFromButtonsPanelControlView(IConnectedDeviceProvider connectedDeviceProvider, IServiceLocator serviceLocator, 
            IApplicationConfigurationLoader applicationConfigurationLoader, IRegionManager regionManager, IAnalyticsApi analyticsApi)
        {
            this.connectedDeviceProvider = connectedDeviceProvider;
            this.serviceLocator = serviceLocator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.regionManager = regionManager;
            this.analyticsApi = analyticsApi;

            // This is set before InitializeComponent and Loaded so that, unless changed first, the
            // device tile is the one selected when the control loads.
            IsRecoveryFromDeviceSelected = true;

            InitializeComponent();
            // The tile styles read from this.Resources come from the skin.
            serviceLocator.GetInstance<IChangeSkinManager>().AddSkinResource(this);
        }

        /// <summary>
        /// The view model is stored as the DataContext. The getter returns null if the DataContext
        /// holds anything that is not this interface.
        /// </summary>
        public IRecoveryFromButtonsPanelControlViewModel Model
        {
            get { return DataContext as IRecoveryFromButtonsPanelControlViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Also called with null arguments from Loaded, so the body must not use sender or e.
        /// </summary>
        private void RecoverFromITunesBackupGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsRecoveryFromDeviceSelected = false;
            
            RecoverFromITunesBackupImage.Style = (Style)this.Resources["SelectedRecoverFromITunesButtonStyle"];
            RecoverFromITunesBackupLabelMain.Style = (Style)this.Resources["SelectedLabelImageButtonStyle"];
            RecoverFromITunesBackupLabel.Style= (Style)this.Resources["SelectedLabelImageButtonStyle"];

            RecoverFromDeviceImage.Style = (Style)this.Resources["RecoverFromDeviceButtonStyle"];
            RecoverFromDeviceLabelMain.Style = (Style)this.Resources["LabelImageButtonStyle"];
            RecoverFromDeviceLabel.Style = (Style)this.Resources["LabelImageButtonStyle"]; 

            // Searching stops on every call, even when the region switch below is skipped.
            connectedDeviceProvider.StopSearchingForConnectedDevice(); 
            
            // The screen marker is the interface's full type name. If it already names the
            // choose-backup screen, the region is left unchanged.
            if (!typeof(IChooseIOSBackupControlView).ToString().Equals(connectedDeviceProvider.latestDisplayedScreen))
            {
                Microsoft.Practices.Composite.Regions.IRegion mainRegion = regionManager.Regions["MainCenterContentRegion"];
                object choosebackupView = mainRegion.GetView(typeof(IChooseIOSBackupControlView).ToString());

                // The lookup uses the same type-name key that the Add call below gives the view.
                // Because of that, a second visit finds and reuses the existing view instead of
                // adding another one.
                if (choosebackupView != null)
                {
                    // The marker is updated only when activation actually happens. If the view is
                    // already active, latestDisplayedScreen keeps its old value.
                    if (!mainRegion.ActiveViews.Contains(choosebackupView))
                    {
                        mainRegion.Activate(choosebackupView);
                        connectedDeviceProvider.latestDisplayedScreen = typeof(IChooseIOSBackupControlView).ToString();
                    }
                }
                else
                {
                    // On first use, the view model is resolved and its View is added under the
                    // type-name key. It is added before being activated, since a region can only
                    // activate a view it contains.
                    var chooseIOSBackupViewModel = serviceLocator.GetInstance<IChooseIOSBackupControlViewModel>();
                    choosebackupView = chooseIOSBackupViewModel.View;
                    mainRegion.Add(choosebackupView, typeof(IChooseIOSBackupControlView).ToString());
                    connectedDeviceProvider.latestDisplayedScreen = typeof(IChooseIOSBackupControlView).ToString();
                    mainRegion.Activate(choosebackupView);
                };
               
            }
            // Sent on every call, whether or not the region changed.
            analyticsApi.PublishMessageEvent("RecoverFromITunesScreen");
        }

        private void RecoverFromDeviceGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsRecoveryFromDeviceSelected = true;
                                
            RecoverFromDeviceImage.Style = (Style)this.Resources["SelectedRecoverFromDeviceButtonStyle"];
            RecoverFromDeviceLabelMain.Style = (Style)this.Resources["SelectedLabelImageButtonStyle"];
            RecoverFromDeviceLabel.Style = (Style)this.Resources["SelectedLabelImageButtonStyle"];

            RecoverFromITunesBackupImage.Style = (Style)this.Resources["RecoverFromITunesButtonStyle"];
            RecoverFromITunesBackupLabelMain.Style = (Style)this.Resources["LabelImageButtonStyle"];
            RecoverFromITunesBackupLabel.Style = (Style)this.Resources["LabelImageButtonStyle"];            
            
            // If a search is already running, it is stopped and started again, so each selection
            // begins a fresh search.
            if (!connectedDeviceProvider.IsSearchingForConnectedDeviceBackgroundWorkerBusy())
            {
                connectedDeviceProvider.StartSearchingForConnectedDevice();
            }
            else
            {
                connectedDeviceProvider.StopSearchingForConnectedDevice();
                connectedDeviceProvider.StartSearchingForConnectedDevice();
            }
            analyticsApi.PublishMessageEvent("RecoverFromDeviceScreen");
        }

        public bool IsRecoveryFromDeviceSelected
        {
            get; set;
        }

        /// <summary>
        /// Loaded can fire more than once, and each time it re-runs the chosen handler, including
        /// its search changes and analytics event.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsRecoveryFromDeviceSelected)
                RecoverFromDeviceGrid_MouseDown(null, null);
            else
                RecoverFromITunesBackupGrid_MouseDown(null, null);
        }

        /// <summary>
        /// Behaves exactly like a click on the device tile.
        /// </summary>
        public void ActivateRecoveryFromDevice()
        {
            RecoverFromDeviceGrid_MouseDown(null, null);
        }

        /// <summary>
        /// Unlike the click handler, this does not stop device searching, skips the
        /// latestDisplayedScreen check, publishes no analytics event, and resolves the view model
        /// through ServiceLocator.Current.
        /// </summary>
        public void ActivateRecoveryFromBackup()
        {
            IsRecoveryFromDeviceSelected = false;

            RecoverFromITunesBackupImage.Style = (Style)this.Resources["SelectedRecoverFromITunesButtonStyle"];
            RecoverFromITunesBackupLabelMain.Style = (Style)this.Resources["SelectedLabelImageButtonStyle"];
            RecoverFromITunesBackupLabel.Style = (Style)this.Resources["SelectedLabelImageButtonStyle"];

            RecoverFromDeviceImage.Style = (Style)this.Resources["RecoverFromDeviceButtonStyle"];
            RecoverFromDeviceLabelMain.Style = (Style)this.Resources["LabelImageButtonStyle"];
            RecoverFromDeviceLabel.Style = (Style)this.Resources["LabelImageButtonStyle"];

            Microsoft.Practices.Composite.Regions.IRegion mainRegion = regionManager.Regions["MainCenterContentRegion"];
            var choosebackupView = mainRegion.GetView(typeof(IChooseIOSBackupControlView).ToString());
            if (choosebackupView != null)
            {
                if (!mainRegion.ActiveViews.Contains(choosebackupView))
                {
                    mainRegion.Activate(choosebackupView);
                }
            }
            else
            {
                choosebackupView = ServiceLocator.Current.GetInstance<IChooseIOSBackupControlViewModel>().View;
                mainRegion.Add(choosebackupView, typeof(IChooseIOSBackupControlView).ToString());
                mainRegion.Activate(choosebackupView);
            }

            // Set on every call, whether or not the view was already active.
            connectedDeviceProvider.latestDisplayedScreen = typeof(IChooseIOSBackupControlView).ToString();
        }
    }
}
