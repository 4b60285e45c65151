/*
 * Shows export progress bound to its view model and offers two buttons. One shows a stop-scanning
 * window created once in the constructor, and the other cancels the export dialog's background
 * worker, reached through the service locator. The interface's Show and Hide forward to the base
 * window, and ShowDialog first sets the shell window as owner.
 */
namespace IPhoneRecovery.Core.Views
{
    using System;
    using System.Windows;

    using IPhoneRecovery.ApplicationSettings;
    using IPhoneRecovery.ApplicationSettings.Common;
    using IPhoneRecovery.Infrastructure.ViewModels;
    using IPhoneRecovery.Infrastructure.Views;

    using Microsoft.Practices.ServiceLocation;

    using MixModes.Synergy.VisualFramework.Windows;

    /// <summary>
    ///     Interaction logic for ExportingDialogWindowView.xaml
    /// </summary>
    public partial class ExportingDialogWindowView : DialogCustomWindow, IExportingDialogWindowView
    {
        private readonly IChangeSkinManager changeSkinManager;

        private readonly StopScanningDialogWindow stopScanningDialogWindow;

        public ExportingDialogWindowView(IChangeSkinManager changeSkinManager)
        {
            // This field is assigned before InitializeComponent so it is set if
            // UserControl_Initialized is raised while the XAML loads.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            LanguagesManager.SetLanguageDictionary(Resources);

            // The window is created and hidden once, so each Stop click shows the same instance
            // modally.
            this.stopScanningDialogWindow = new StopScanningDialogWindow();
            this.stopScanningDialogWindow.Hide();
        }

        public IExportingDialogWindowViewModel Model
        {
            get
            {
                return this.DataContext as IExportingDialogWindowViewModel;
            }

            set
            {
                this.DataContext = value;
            }
        }

        public bool? ShowDialog()
        {
            // Owner is the shell window when the resolved shell view is a Window, otherwise null.
            this.Owner = ServiceLocator.Current.GetInstance<IShellView>() as Window;
            return base.ShowDialog();
        }

        private void StopScanButton_Click(object sender, RoutedEventArgs e)
        {
            this.stopScanningDialogWindow.ShowDialog();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            this.changeSkinManager.AddSkinResource(this.ExportingDialogCustomWindow);
        }
        #region IExportingDialogWindowView Members

        void IExportingDialogWindowView.Show()
        {
            base.Show();
        }

        void IExportingDialogWindowView.Hide()
        {
            base.Hide();
        }

        #endregion

        /// <summary>
        /// Stops the export worker of the export dialog; it ends after the list being written.
        /// </summary>
        private void CancelExportingButton_Click(object sender, RoutedEventArgs e)
        {
            // This reaches only the worker of the instance the service locator returns. The
            // property is null until that dialog's Export click has run, and CancelAsync only
            // raises CancellationPending for Export_DoWork to check.
            ServiceLocator.Current.GetInstance<IExportDialogWindow>().ExportBackgroundWorker.CancelAsync();
        }
    }
}
