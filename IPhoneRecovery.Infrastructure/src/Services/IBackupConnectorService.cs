/*
 * Declares backup setup and the loading of device info from a backup folder, given either as a
 * DirectoryInfo or as a path string; a third overload fills a reference the caller passes in.
 */
using System.IO;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;

namespace IPhoneRecovery.Infrastructure.Services
{
    /// <summary>
    /// Interface prepared for manipulation with iOS backups.
    /// </summary>
    public interface IBackupConnectorService
    {
        void IOSBackupsInitialization();

        IDeviceInfo DeviceInfoInitializationFromBackup(DirectoryInfo backupDirectoryInfo);
        IDeviceInfo DeviceInfoInitializationFromBackup(string backupDirectoryPath);
        void DeviceInfoInitializationFromBackup(ref IDeviceInfo deviceInfo);
    }
}
