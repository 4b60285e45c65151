/*
 * Code-behind for a WPF loading panel whose bindings use Model, a view model stored as the
 * DataContext. One stop-scanning dialog is created in the constructor, kept hidden, and shown
 * modally each time the stop button is clicked. On initialization the button panel is registered
 * with the skin manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for LoadingDataPanelControlView.xaml
    /// </summary>
    public partial class LoadingDataPanelControlView : ILoadingDataPanelControlView
    {
        #region implementation of Constructors and Destructors

        /// <summary>
        /// implementation of changeSkinManager
        /// </summary>
        private IChangeSkinManager changeSkinManager;

        private StopScanningDialogWindow stopScanningDialogWindow;

        private readonly IAnalyticsApi analyticsApi;

        #endregion

        #region Constructors

        /// <summary>
        /// Create a new instance of <see cref="LoadingDataPanelControlView"/>.
        /// </summary>
        public LoadingDataPanelControlView(IChangeSkinManager changeSkinManager, IAnalyticsApi analyticsApi)
        {
            // Assigned before InitializeComponent because the Initialized handler, wired in the
            // XAML, can run during that call and needs the skin manager.
            this.changeSkinManager = changeSkinManager;

            InitializeComponent();

            this.analyticsApi = analyticsApi;

            // A single dialog instance is created here and reused for every click rather than
            // built on each click.
            this.stopScanningDialogWindow = new StopScanningDialogWindow();
            this.stopScanningDialogWindow.Hide();
        }

        #endregion

        #region Accessors



        /// <summary>
        /// Gets or sets the <see cref="ILoadingDataPanelControlViewModel"/>.
        /// </summary>
        public ILoadingDataPanelControlViewModel Model
        {
            get
            {
                // Returns null when DataContext holds anything other than this view model type.
                return DataContext as ILoadingDataPanelControlViewModel;
            }

            set
            {
                DataContext = value;
            }
        }

        #endregion

        #region Handlers

        private void StopScanButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks this handler until the dialog is dismissed.
            this.stopScanningDialogWindow.ShowDialog();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(this.ButtonsPanelUserControl);
        }
        #endregion
    }
}
