/*
 * Describes one iOS device or iTunes backup, as a bindable object whose CustomExport-marked
 * properties hold identity fields and whose other members derive status, folder paths and a lazily
 * loaded size. Most data arrives in one of two ways: callers set properties directly, or they set
 * IOSBackup and then call LoadDataFromIOSBackup, which fills the identity fields from the backup's
 * Info plist and falls back to the Manifest plist's Lockdown dictionary. The folder helpers and
 * several getters read IOSBackup, so it must be assigned before they are used. Application
 * settings and configuration are fetched from the service locator on each call, not cached.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Threading;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Converters;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;
using IPhoneRecovery.Models.Export;
using IPhoneRecovery.Util;
using Microsoft.Practices.ServiceLocation;
using System.Windows.Threading;
using System.Windows;

namespace IPhoneRecovery.Infrastructure.Models
{
    /// <summary>
    /// Change notification from the base class is raised only by DeviceBackupSize; the other
    /// properties do not notify when they are set.
    /// </summary>
    public class DeviceInfo : BaseNotifyPropertyChanged, IDeviceInfo
    {
        /// <summary>
        /// Cached size text; it stays null or empty until a background load completes or a caller
        /// sets it.
        /// </summary>
        string deviceBackupSize;

        public string BackupCreatedDate 
        { 
            get; 
            set; 
        }

        [CustomExport]
        public string BackupLocation 
        { 
            get; 
            set; 
        }

        public bool IsBrokenBackup 
        { 
            get; 
            set; 
        }

        [CustomExport]
        public string FirmwareVersion 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Re-reads the license mode from the service locator on every access, so the result
        /// follows the current license without any refresh.
        /// </summary>
        public bool IsPadLockDisplayed 
        {
            get
            {
                IApplicationSettings global = ServiceLocator.Current.GetInstance<IApplicationSettings>();
                if (global != null)
                {
                    // True only for the two backup-and-restore license modes; any other mode, or
                    // no settings instance, gives false.
                    if (global.LicenseMode.Equals(IPhoneRecovery.ApplicationSettings.Licence.LicenseMode.Back_And_Restore) ||
                        global.LicenseMode.Equals(IPhoneRecovery.ApplicationSettings.Licence.LicenseMode.Back_And_Restore_Wifi))
                    {
                        return true;    
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// IsRecoverable and IsNotRecoverable are always opposite views of IsBrokenBackup, so each
        /// binding can use a positive flag.
        /// </summary>
        public bool IsRecoverable 
        {
            get { return !IsBrokenBackup; }
        }

        public bool IsNotRecoverable 
        {
            get { return IsBrokenBackup; }
        }

        public int DevicePointer 
        { 
            get; 
            set; 
        }

        public int HAfc 
        {
            get; 
            set; 
        }

        [CustomExport]
        public string DeviceName
        {
            get;
            set;
        }

        [CustomExport]
        public string DeviceId 
        {
            get;
            set;
        }

        [CustomExport]
        public string DisplayName
        {
            get;
            set;
        }

        [CustomExport]
        public string Imei 
        {
            get;
            set;
        }

        [CustomExport]
        public string ProductType 
        {
            get;
            set;
        }

        [CustomExport]
        public string ProductVersion 
        {
            get;
            set;
        }

        [CustomExport]
        public string SerialNumber 
        {
            get;
            set;
        }

        [CustomExport]
        public string UniqueIdentifier 
        {
            get;
            set;
        }

        [CustomExport]
        public string Sim 
        {
            get;
            set;
        }

        [CustomExport]
        public string Imsi 
        {
            get;
            set;
        }

        [CustomExport]
        public string ActivationState 
        {
            get;
            set;
        }

        [CustomExport]
        public string DevicePhoneNumber 
        {
            get;
            set;
        }

        [CustomExport]
        public string DeviceModelNumber 
        {
            get;
            set;
        }

        [CustomExport]
        public string DeviceWiFiAddress 
        {
            get;
            set;
        }

        [CustomExport]
        public string DeviceBaseBandBootloaderVersion 
        {
            get;
            set;
        }

        [CustomExport]
        public string DeviceBaseBandVersion 
        {
            get;
            set;
        }

        [CustomExport]
        public bool Jailbroken 
        {
            get;
            set;
        }

        /// <summary>
        /// XmlSerializer skips this property, so a deserialized instance has a null IOSBackup; the
        /// getters that check for null then fall back to empty or false values.
        /// </summary>
        [XmlIgnore]
        public IOSBackup IOSBackup 
        {
            get;
            set;
        }

        /// <summary>
        /// After LoadDataFromIOSBackup both halves come from the product type: for example a
        /// DeviceName of "A" and a ProductType of "B" give "A - B".
        /// </summary>
        public string DeviceAndDisplayName
        {
            get 
            { 
                return DeviceName + " - " + ProductType; 
            }
        }

        public bool IsEncrypted
        {
            get
            {
                // Any backup that is missing counts as not encrypted.
                if (IOSBackup != null && IOSBackup.IsEncrypted)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsNotEncrypted
        {
            get
            {
                return !IsEncrypted;
            }
        }

        public string EncryptedBackupStatusMessage
        {
            get
            {
                if (IOSBackup != null && IOSBackup.IsEncrypted)
                {
                    return "iTunes backup was encrypted.";
                }
                return string.Empty;
            }
            // Values assigned here are discarded; the text is always derived from IOSBackup.
            set
            {
            }
        }

        private string _iosBackupCreationDate;
        public string IOSBackupCreationDate
        {
            // A value set explicitly takes precedence; otherwise the backup's last-backup date is
            // formatted on every read, and with no backup the result is an empty string.
            get
            {
                if (string.IsNullOrEmpty(_iosBackupCreationDate))
                {
                    if (IOSBackup != null)
                    {
                        return DateUtils.DateTimeToString(IOSBackup.InfoPList.LastBackupDate);
                    }
                    return string.Empty;
                }
                return _iosBackupCreationDate;
            }
            set
            {
                _iosBackupCreationDate = value;
            }
        }

        /// <summary>
        /// Joins the configured extraction folder with the backup directory's own name, so the
        /// folder "E" and the backup directory "abc" give "E\abc". The directory is not created,
        /// and IOSBackup must be set.
        /// </summary>
        public DirectoryInfo UnpackTempITunesBackupFolder()
        {
            IApplicationSettings global = ServiceLocator.Current.GetInstance<IApplicationSettings>();
            IApplicationConfigurationLoader configurationLoader = ServiceLocator.Current.GetInstance<IApplicationConfigurationLoader>();

            return new DirectoryInfo(Path.Combine(configurationLoader.getApplicationConfiguration().ExtractedBackupFolder, IOSBackup.DirectoryInfo.Name));
        }

        /// <summary>
        /// Gives the configured custom backup folder plus a subfolder named after DeviceId.
        /// Constructing the DirectoryInfo does not create the folder on disk.
        /// </summary>
        public DirectoryInfo ConnectedDeviceCustomBackupFolder()
        {
            IApplicationSettings global = ServiceLocator.Current.GetInstance<IApplicationSettings>();
            IApplicationConfigurationLoader configurationLoader = ServiceLocator.Current.GetInstance<IApplicationConfigurationLoader>();

            return new DirectoryInfo(Path.Combine(configurationLoader.getApplicationConfiguration().CustomBackupFolder, this.DeviceId));
        }

        public DirectoryInfo LocalITunesBackupFolder()
        {
            return new DirectoryInfo(IOSBackup.DirectoryInfo.FullName);
        }

        /// <summary>
        /// Resolves filename relative to the backup directory. It requires IOSBackup and its
        /// DirectoryInfo to be set.
        /// </summary>
        public FileInfo LocatITunesBackupFileInfo(String filename)
        {
            return new FileInfo(Path.Combine(IOSBackup.DirectoryInfo.FullName, filename));
        }

        public int IosMajorProductVersion
        {
            get
            {
                // Takes the text before the first dot, so "7.1.2" gives IndexOf 1, then "7", then
                // 7. A null or empty version, including the empty string that
                // LoadDataFromIOSBackup stores when no version is found, gives -1.
                if (!string.IsNullOrEmpty(this.ProductVersion))
                {
                    string productVersion = this.ProductVersion.Substring(0, this.ProductVersion.IndexOf('.'));
                    return Int32.Parse(productVersion);
                }
                return -1;
            }
        }

        /// <summary>
        /// Does nothing when IOSBackup is null. Otherwise each field is filled in the same order of
        /// preference: the Info plist value, then the Lockdown dictionary entry, then a fixed
        /// placeholder such as "Unknown" or "N/A".
        /// </summary>
        public void LoadDataFromIOSBackup()
        {
            if (IOSBackup != null)
            {
                System.Collections.IDictionary lockdownPList = null;
                // The Lockdown dictionary is optional, so every later lookup checks it for null
                // before reading a key.
                if (IOSBackup.ManifestPlist != null && IOSBackup.ManifestPlist.Contains("Lockdown"))
                {
                    lockdownPList = (System.Collections.IDictionary)IOSBackup.ManifestPlist["Lockdown"];
                }

                // DeviceName is built from the product type code, not from the device's own name.
                // A value from the Info plist goes through DeviceConverter, while a Lockdown
                // fallback is stored raw.
                if (string.IsNullOrEmpty(IOSBackup.InfoPList.ProductType))
                {
                    if (lockdownPList != null && lockdownPList.Contains("ProductType"))
                    {
                        DeviceName = (string)lockdownPList["ProductType"];
                    }
                    else
                    {
                        DeviceName = "Unknown";
                    }
                }
                else
                {
                    DeviceName = DeviceConverter.ConvertDeviceTypeCode(IOSBackup.InfoPList.ProductType);
                }

                // DisplayName holds the device's user-visible name. Only a value from the Info
                // plist is passed through DeviceConverter.
                if (string.IsNullOrEmpty(IOSBackup.InfoPList.DeviceName))
                {
                    if (lockdownPList != null && lockdownPList.Contains("DeviceName"))
                    {
                        DisplayName = (string)lockdownPList["DeviceName"];
                    }
                    else
                    {
                        DisplayName = "Unknown";
                    }
                }
                else
                {
                    DisplayName = DeviceConverter.ConvertDeviceName(IOSBackup.InfoPList.DeviceName);
                }

                // The Imsi property receives the Info plist's Iccid value and has no Lockdown
                // fallback.
                if (string.IsNullOrEmpty(IOSBackup.InfoPList.Iccid))
                {
                    Imsi = "Unknown";
                }
                else
                {
                    Imsi = IOSBackup.InfoPList.Iccid;
                }

                if (string.IsNullOrEmpty(IOSBackup.InfoPList.Imei))
                {
                    Imei = "Unknown";
                }
                else
                {
                    Imei = IOSBackup.InfoPList.Imei;
                }

                if (string.IsNullOrEmpty(IOSBackup.InfoPList.DevicePhoneNumber))
                {
                    DevicePhoneNumber = "Unknown";
                }
                else
                {
                    DevicePhoneNumber = IOSBackup.InfoPList.DevicePhoneNumber;
                }

                if (string.IsNullOrEmpty(IOSBackup.InfoPList.ProductType))
                {
                    if (lockdownPList != null && lockdownPList.Contains("ProductType"))
                    {
                        this.ProductType = (string)lockdownPList["ProductType"];
                    }
                    else
                    {
                        this.ProductType = "Unknown";
                    }
                }
                else
                {
                    ProductType = IOSBackup.InfoPList.ProductType;
                }

                // Here the fallback is an empty string rather than "Unknown", which keeps
                // IosMajorProductVersion returning -1 instead of parsing text.
                if (string.IsNullOrEmpty(IOSBackup.InfoPList.ProductVersion))
                {
                    if (lockdownPList != null && lockdownPList.Contains("ProductVersion"))
                    {
                        ProductVersion = (string)lockdownPList["ProductVersion"];
                    }
                    else
                    {
                        ProductVersion = string.Empty;
                    }
                }
                else
                {
                    ProductVersion = IOSBackup.InfoPList.ProductVersion;
                }

                if (string.IsNullOrEmpty(IOSBackup.InfoPList.SerialNumber))
                {
                    if (lockdownPList != null && lockdownPList.Contains("SerialNumber"))
                    {
                        SerialNumber = (string)lockdownPList["SerialNumber"];
                    }
                    else
                    {
                        SerialNumber = "N/A";
                    }
                }
                else
                {
                    SerialNumber = IOSBackup.InfoPList.SerialNumber;
                }

                // DeviceId comes from the target identifier, or else from the Lockdown
                // UniqueDeviceID. ConnectedDeviceCustomBackupFolder later uses it as a folder
                // name, including the "N/A" placeholder.
                if (string.IsNullOrEmpty(IOSBackup.InfoPList.TargetIdentifier))
                {
                    if (lockdownPList != null && lockdownPList.Contains("UniqueDeviceID"))
                    {
                        DeviceId = (string)lockdownPList["UniqueDeviceID"];
                    }
                    else
                    {
                        DeviceId = "N/A";
                    }
                }
                else
                {
                    DeviceId = IOSBackup.InfoPList.TargetIdentifier;
                }

                DateTime d = IOSBackup.InfoPList.LastBackupDate;
                // 24-hour clock and fixed separators, e.g. "03-05-2014 14:30".
                BackupCreatedDate = IOSBackup.InfoPList.LastBackupDate.ToString("MM-dd-yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        #region Application data properties

        /// <summary>
        /// Kept out of XML serialization, so the size is recomputed from disk instead of restored.
        /// </summary>
        [XmlIgnore]
        public string DeviceBackupSize
        {
            get
            {
                // An empty cache starts a background load and shows a placeholder. Every read that
                // finds the cache still empty starts another load.
                if (string.IsNullOrEmpty(deviceBackupSize))
                {
                    LoadBackupSizeAsync();
                    return ("Loading ...");
                }
                else
                {
                    return deviceBackupSize;
                }
            }
            set
            {
                deviceBackupSize = value;
                // The notification makes bound views read the getter again, which now returns the
                // cached size instead of "Loading ...".
                OnPropertyChanged("DeviceBackupSize");
            }
        }

        /// <summary>
        /// Has no effect unless both IOSBackup and its DirectoryInfo are set. Otherwise it measures
        /// the backup directory on a worker thread and stores the text result through the
        /// DeviceBackupSize setter.
        /// </summary>
        public void LoadBackupSizeAsync()
        {
            if (IOSBackup != null && IOSBackup.DirectoryInfo != null)
            {
                // Errors thrown while setting up or starting the worker are swallowed. An error
                // inside DoWork comes back in e.Error, and the size is then left as it was.
                try
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += delegate(object s, DoWorkEventArgs e)
                    {
                        // The size is computed off the calling thread, so a large backup directory
                        // does not block the caller while it is scanned.
                        string result = DirectoryUtils.GetDirectorySize(IOSBackup.DirectoryInfo.FullName);
                        e.Result = result;
                    }; worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs e)
                    {
                        // A failed or empty result leaves DeviceBackupSize unset, so the next read
                        // of the getter starts a new attempt.
                        string size = e.Error == null ? e.Result as string : null;
                        if (!string.IsNullOrEmpty(size))
                        {
                            // The assignment is queued on the dispatcher of the thread that raises
                            // the completion event, and the setter then raises the property change
                            // from there.
                            Dispatcher.CurrentDispatcher.BeginInvoke((ThreadStart)delegate
                            {
                                this.DeviceBackupSize = size;
                            });
                        }
                        // Each worker is disposed once its completion handler has run, whether or
                        // not a size was produced.
                        worker.Dispose();
                    }; worker.RunWorkerAsync();
                }
                catch(Exception)
                {
                }
            }
        }
        #endregion
    }
}
