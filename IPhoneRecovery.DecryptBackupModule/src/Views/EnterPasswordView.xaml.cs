/*
 * The password page of the encrypted-backup dialog. OK passes the typed password to
 * EnterPasswordViewModel, and Cancel asks the window to run its cancel state. When the view model
 * rejects the password, the box is cleared and an error text is shown. ClearPassword resets both,
 * and the window calls it each time it shows the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DecryptBackupModule.ViewModels;
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.DecryptBackupModule.Views
{
    /// <summary>
    /// The enter-password page of EncryptedBackupMainWindow.
    /// </summary>
    public partial class EnterPasswordView : UserControl
    {
        private readonly IChangeSkinManager changeSkinManager;
        private readonly IEncryptedBackupMainWindow encryptedBackupMainWindow;
        private readonly EnterPasswordViewModel viewModel;

        public EnterPasswordView(IChangeSkinManager changeSkinManager, IEncryptedBackupMainWindow encryptedBackupMainWindow, EnterPasswordViewModel viewModel)
        {
            // Assigned before InitializeComponent because the Initialized handler runs inside that
            // call and registers this control with the skin manager.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.encryptedBackupMainWindow = encryptedBackupMainWindow;
            this.viewModel = viewModel;
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        public void ClearPassword()
        {
            PasswordBox.Clear();
            WrongPasswordTextBlock.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// On success the view model hides the window itself, so this handler has nothing left to
        /// do in that case.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // A wrong password keeps the page open so the user can try again.
            if (!viewModel.EnterPassword(PasswordBox.Password))
            {
                PasswordBox.Clear();
                WrongPasswordTextBlock.Visibility = Visibility.Visible;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            encryptedBackupMainWindow.ShowPageAccordingToState(GuiOperationState.CancelEnterPasswordView);
        }

        private void EnterPasswordView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(EnterPasswordViewUserControl);
        }
    }
}
