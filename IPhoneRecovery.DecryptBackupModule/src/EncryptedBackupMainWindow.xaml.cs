/*
 * Hosts the password dialog for an encrypted backup and switches its content region between
 * showing the password page and cancelling. DisplayEnterPasswordView resolves EnterPasswordView
 * through the service locator the first time, reuses it afterwards, and clears it on every
 * display. CancelEnterPasswordView reports the cancel to the connected-device provider when the
 * dialog came from that view, then hides the window. EnterPasswordViewModel reads DeviceInfo and
 * IsInitiatedFromConnectedIOSDevicesView when a password is entered.
 */
using System;
using System.Windows;
using System.Windows.Input;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DecryptBackupModule.Views;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;

namespace IPhoneRecovery.DecryptBackupModule
{
    /// <summary>
    /// Asks for the password of an encrypted backup. Resolved while MainWindow is built, so the
    /// constructor takes no service that leads back to the regions service; those are resolved
    /// when the user acts.
    /// </summary>
    public partial class EncryptedBackupMainWindow : DialogCustomWindow, IEncryptedBackupMainWindow
    {
        private readonly IRegionManager regionManager;
        private readonly IServiceLocator serviceLocator;
        private readonly IChangeSkinManager changeSkinManager;

        public EncryptedBackupMainWindow(IRegionManager regionManager, IServiceLocator serviceLocator, IChangeSkinManager changeSkinManager)
        {
            // The Initialized handler runs inside InitializeComponent and uses this field.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        #region IEncryptedBackupMainWindow Members

        public IDeviceInfo DeviceInfo { get; set; }

        public bool IsInitiatedFromConnectedIOSDevicesView { get; set; }

        public RecoveryGroup CurrentRecoveryGroup { get; set; }

        public void ShowPageAccordingToState(GuiOperationState guiOperationState)
        {
            var contentRegion = regionManager.Regions[RegionNames.EncryptedBackupMainWindowContent];
            switch (guiOperationState)
            {
                case GuiOperationState.DisplayEnterPasswordView:
                    {
                        // The view is registered under its type name, so a second display finds
                        // the same instance instead of resolving a new one.
                        var view = (EnterPasswordView)contentRegion.GetView(typeof(EnterPasswordView).ToString());
                        if (view == null)
                        {
                            view = serviceLocator.GetInstance<EnterPasswordView>();
                            contentRegion.Add(view, typeof(EnterPasswordView).ToString());
                        }
                        // Clearing on every display also hides the wrong-password message left
                        // over from an earlier attempt.
                        view.ClearPassword();
                        contentRegion.Activate(view);
                        break;
                    }
                case GuiOperationState.CancelEnterPasswordView:
                    {
                        // The backup worker waits for this dialog; the flag tells its completion
                        // handler to go back to the connected-device view instead of scanning.
                        if (IsInitiatedFromConnectedIOSDevicesView)
                        {
                            var connectedDeviceProvider = ServiceLocator.Current.GetInstance<IConnectedDeviceProvider>();
                            connectedDeviceProvider.IsEncryptedBackupAndCanceled = true;
                            connectedDeviceProvider.IsEncryptedBackupDialogWindowClosed = true;
                        }
                        // Hide rather than Close ends the modal ShowDialog call but leaves the
                        // window able to be shown again, which WPF does not allow for a closed
                        // window.
                        Hide();
                        break;
                    }
            }
        }

        /// <summary>
        /// This hides Window.ShowDialog with new, so Owner is set only when the call goes through
        /// this type or its interface. A call made through a plain Window reference runs the base
        /// method without an owner.
        /// </summary>
        public new void ShowDialog()
        {
            Owner = (Window)ServiceLocator.Current.GetInstance<IShellView>();
            base.ShowDialog();
        }

        #endregion

        /// <summary>
        /// Only the first click of a sequence cancels; the second event of a double click has
        /// ClickCount 2 and is ignored, so cancel runs once.
        /// </summary>
        public override void OnDialogCustomWindowCloseClick(object source, MouseButtonEventArgs args)
        {
            if (args.ClickCount == 1)
                ShowPageAccordingToState(GuiOperationState.CancelEnterPasswordView);
        }

        private void EncryptedBackupMainWindow_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(EncryptedBackupDialogCustomWindow);
        }
    }
}
