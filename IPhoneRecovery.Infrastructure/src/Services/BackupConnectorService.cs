/*
 * Finds iTunes backups on disk and turns each into an IDeviceInfo. IOSBackupsInitialization scans
 * the configured backup directory on a background worker, loads each subfolder through the backup
 * loader service, and publishes an IOSBackupAddToListUpdateEvent for each one that loads. The
 * DeviceInfoInitializationFromBackup overloads load a single backup by path or by DirectoryInfo,
 * or refresh an existing device info in place. All loading goes through LoadIOSBackup, which logs
 * a failure and returns null instead of throwing.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Properties;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;
using System;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;

namespace IPhoneRecovery.Infrastructure.Services
{
    public class BackupConnectorService : IBackupConnectorService
    {

        readonly ILoggerFacade logger;
        readonly IEventAggregator eventAggregator;
        readonly IIOSBackupLoaderService backupLoaderService;
        readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        IDeviceManager deviceManager;
        readonly IApplicationSettings applicationSettings;

        public BackupConnectorService(ILoggerFacade logger, IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader, 
            IApplicationSettings applicationSettings, IIOSBackupLoaderService backupLoaderService, IDeviceManager deviceManager)
        {
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;   
            this.backupLoaderService = backupLoaderService;
            this.logger = logger;
            this.eventAggregator = eventAggregator;
            this.deviceManager = deviceManager;
        }

        public void IOSBackupsInitialization()
        {
            // The scan runs off the calling thread: RunWorkerAsync returns at once, and results
            // reach the rest of the program only through published events.
            BackgroundWorker initializationWorker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            initializationWorker.DoWork += BackupsInitialization_DoWork;
            initializationWorker.RunWorkerAsync();
        }

        private void BackupsInitialization_DoWork(object sender, DoWorkEventArgs e)
        {
            var backupLocation = applicationConfigurationLoader.getApplicationConfiguration().BackupDirectory;
            var backupRootDirectory = new DirectoryInfo(backupLocation);
            logger.Log("iTunes backups initialization in directory ... " + backupRootDirectory.FullName, Category.Debug, Priority.High);

            // If the backup directory does not exist, the scan ends without publishing anything.
            if (backupRootDirectory.Exists)
            {
                DirectoryInfo[] dirs = backupRootDirectory.GetDirectories();
                // Each subfolder is tried on its own. An exception for one folder is logged and
                // the loop moves on, so one damaged backup does not stop the rest.
                for (int i = 0; i < dirs.Count(); i++)
                {
                    try
                    {
                        DirectoryInfo dir = dirs[i];
                        var deviceInfo = DeviceInfoInitializationFromBackup(dir);

                        // A folder that fails to load yields null and is skipped without an event.
                        if (deviceInfo != null)
                        {
                            // This publish happens on the worker thread, once per successfully
                            // loaded folder.
                            eventAggregator.GetEvent<IOSBackupAddToListUpdateEvent>()
                                .Publish(new IOSBackupAddToListUpdateEvent { DeviceInfo = deviceInfo });
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Log(ex.ToString(), Category.Exception, Priority.High);
                    }
                }
            }
        }

        public IDeviceInfo DeviceInfoInitializationFromBackup(DirectoryInfo backupDirectoryInfo)
        {
            // The customDirectory flag is passed as false in every call in this class.
            var backup = LoadIOSBackup(backupDirectoryInfo, false);
            if (backup != null)
            {
                var deviceInfo = new Models.DeviceInfo();
              
                // For a snapshot backup, the recorded location is the snapshot folder; otherwise
                // it is the backup folder itself. The ref overload later reopens this same path.
                if (backup.IsSnapshot)
                {
                    deviceInfo.BackupLocation = backup.SnapshotDirectoryInfo.FullName;
                }
                else
                {
                    deviceInfo.BackupLocation = backup.DirectoryInfo.FullName;
                }
                
                deviceInfo.IOSBackup = backup;
                deviceInfo.LoadDataFromIOSBackup();
                logger.Log(String.Format(Resources.IOSBackupFound, deviceInfo.DeviceId), Category.Debug, Priority.High);
                return deviceInfo;
            }

            return null;
        }

        public IDeviceInfo DeviceInfoInitializationFromBackup(string backupDirectoryPath)
        {
            var backupDirectoryInfo = new DirectoryInfo(backupDirectoryPath);

            return DeviceInfoInitializationFromBackup(backupDirectoryInfo);
        }


        /// <summary>
        /// Reloads the backup for an existing device info from its stored BackupLocation, and does
        /// nothing for null. The cast needs the concrete Models.DeviceInfo type and throws
        /// InvalidCastException otherwise. A missing folder or a failed load throws an Exception
        /// carrying the folder path, whereas the other overloads return null.
        /// </summary>
        public void DeviceInfoInitializationFromBackup(ref IDeviceInfo deviceInfo)
        {
            if (deviceInfo != null)
            {
                var deviceInfoConcrete = (Models.DeviceInfo)deviceInfo;

                var backupDirectoryInfo = new DirectoryInfo(deviceInfoConcrete.BackupLocation);
                if (backupDirectoryInfo.Exists)
                {
                    var backup = LoadIOSBackup(backupDirectoryInfo, false);
                    if (backup != null)
                    {
                        deviceInfoConcrete.IOSBackup = backup;
                        deviceInfoConcrete.LoadDataFromIOSBackup();
                    }
                    else
                    {
                        throw new Exception("Backup could not initialized " + backupDirectoryInfo.FullName);
                    }
                }
                else
                {
                    throw new Exception("Backup could not be found " + backupDirectoryInfo.FullName);
                }
            }
        }




        /// <summary>
        /// Any exception from the loader is logged at debug level without its details and turned
        /// into null. Callers therefore check for null rather than catching.
        /// </summary>
        private IOSBackup LoadIOSBackup(DirectoryInfo directoryInfo, bool customDirectory)
        {
            logger.Log("Loading iTunes backups, custom directory " + customDirectory.ToString(), Category.Debug, Priority.High);

            try
            {
                return backupLoaderService.Load(directoryInfo, customDirectory);
            }
            catch (Exception)
            {
                logger.Log("iTunes backup could not be initialized ... " + directoryInfo.FullName, Category.Debug, Priority.High);
                return null;
            }
        }

    }
}
