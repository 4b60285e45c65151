/*
 * Declares control of a connected device: start and stop pairs for the background search and for
 * backup creation, a busy check on the search, support-package version queries, a connection
 * attempt returning DeviceOperationResult, and screen and encrypted-backup flags.
 */
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;

namespace IPhoneRecovery.Infrastructure.Services
{
    public interface IConnectedDeviceProvider
    {
        void StartSearchingForConnectedDevice();
        void StopSearchingForConnectedDevice();
        bool IsSearchingForConnectedDeviceBackgroundWorkerBusy();
        void StartCreatingBackupForConnectedDevice();
        void StopCreatingBackupForConnectedDevice();
        void StopAllBackgroundProcesses();
        string GetVersionAppleMobileDeviceSupport();
        string GetVersionAppleApplicationSupport();
        DeviceOperationResult TryConnectToDevice();
        string latestDisplayedScreen { get; set; }
        bool IsEncryptedBackupDialogWindowClosed { get; set; }
        bool IsEncryptedBackupAndCanceled { get; set; }
    }
}
