using System.IO;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;

namespace IPhoneRecovery.Infrastructure.Services
{
    /// <summary>
    /// Interface developed for loading iOS backups located on file system
    /// </summary>
    public interface IIOSBackupLoaderService
    {
        /// <summary>
        /// Set customDirectory when the folder was picked by the user rather than found in the
        /// default backup location.
        /// </summary>
        IOSBackup Load(DirectoryInfo directoryInfo, bool customDirectory);
        /// <summary>
        /// Extraction of the media domain is optional because it is only needed when
        /// extractMediaDomain is set.
        /// </summary>
        void ExtractIOSBackupFilesToTempDir(IDeviceInfo backup, bool extractMediaDomain);
    }
}
