/*
 * Describes a device whose backup is being read. It exposes identity, version and telephony
 * strings, folders for the local, custom and unpacked temporary backups, the parsed IOSBackup, and
 * flags for broken and encrypted backups. Most properties are settable, so callers can fill them
 * from backup metadata. FileInfo lookup by file name and a load step working from the IOSBackup
 * are left to each implementation.
 */
using System;
using System.IO;
using IPhoneRecovery.Models.ITunesBackups;

namespace IPhoneRecovery.Models
{
    public interface IDeviceInfo
    {
        int DevicePointer { get; }

        string DeviceId { get; }

        string ProductVersion { get; }

        DirectoryInfo LocalITunesBackupFolder(); 
        DirectoryInfo ConnectedDeviceCustomBackupFolder();        

        DirectoryInfo UnpackTempITunesBackupFolder();

        void LoadDataFromIOSBackup();

        string DeviceAndDisplayName { get; }

        FileInfo LocatITunesBackupFileInfo(String filename);

        int IosMajorProductVersion { get; }
        IOSBackup IOSBackup { get; set; }

        bool IsBrokenBackup { get; set; }   
               
        string BackupLocation { get; set; }

        string DeviceName { get; set; }
        string IOSBackupCreationDate { get; set; }
        string ProductType { get; set; }

        string FirmwareVersion { get; set; }
        string DevicePhoneNumber { get; set; }
        string DisplayName { get; set; }
        string SerialNumber { get; set; }
        string DeviceModelNumber { get; set; }

        string Imsi { get; set; }
        string Imei { get; set; }
                        
        bool IsNotEncrypted { get; }
        bool IsEncrypted { get; }
    }
}
