using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.DecryptBackupModule.ViewModels
{
    /// <summary>
    /// Unlocks the backup's key bag with the entered password, then lets the scan go on the way
    /// the window's caller expects.
    /// </summary>
    public class EnterPasswordViewModel
    {
        private readonly IEncryptedBackupMainWindow encryptedBackupMainWindow;

        public EnterPasswordViewModel(IEncryptedBackupMainWindow encryptedBackupMainWindow)
        {
            this.encryptedBackupMainWindow = encryptedBackupMainWindow;
        }

        /// <summary>
        /// False when the password does not unlock the key bag; the window then stays open.
        /// </summary>
        public bool EnterPassword(string password)
        {
            var deviceInfo = encryptedBackupMainWindow.DeviceInfo;
            if (!deviceInfo.IOSBackup.KeyBag.Unlock(password))
                return false;

            if (encryptedBackupMainWindow.IsInitiatedFromConnectedIOSDevicesView)
            {
                // The backup worker's completion handler starts the scan once the dialog returns.
                var connectedDeviceProvider = ServiceLocator.Current.GetInstance<IConnectedDeviceProvider>();
                connectedDeviceProvider.IsEncryptedBackupAndCanceled = false;
                connectedDeviceProvider.IsEncryptedBackupDialogWindowClosed = true;
                encryptedBackupMainWindow.Hide();
            }
            else
            {
                // RecoverFromBackup stopped at this dialog, so the scan starts here as it does for
                // a backup that is not encrypted; the scan extracts and decrypts the files.
                encryptedBackupMainWindow.Hide();
                var regionsService = ServiceLocator.Current.GetInstance<IRegionsService>();
                regionsService.LoadMainModuleButtonsAndView();
                regionsService.DeviceInfo = deviceInfo;
                regionsService.InitiateRecoveryFromBackup(true);
            }
            return true;
        }
    }
}
