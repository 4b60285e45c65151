/*
 * Scans the photo library SQLite database of an iOS backup and sorts each listed photo or video
 * into one of six folders: camera roll, photo stream and apps, once for photos and once for
 * videos. It also copies the chosen files out to disk when asked. RecoverFromIOSBackup drives a
 * scan: it resets the counters, creates the folders, runs ProcessDatabaseForDevice over the
 * current backup and, on recovery from a device, over older backups of the same device, then fills
 * the license text and the scan report. ProcessDatabaseForDevice maps each row to a backup file
 * and a thumbnail, then hands it to AddToFolderIfDoesNotExists, which counts it and applies the
 * trial limits. An export reads the folders a scan created.
 */
using System;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DcmiModule.DcmiButton;
using IPhoneRecovery.DcmiModule.DcmiList;
using IPhoneRecovery.DcmiModule.Models;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Database;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models;
using System.Collections.Generic;
using IPhoneRecovery.Util;
using System.Data.SQLite;
using System.IO;
using System.Windows.Media.Imaging;
using System.Linq;
using IPhoneRecovery.Infrastructure.Events;
using System.ComponentModel;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Models.ReportInfo;
using IPhoneRecovery.Infrastructure.Models;

namespace IPhoneRecovery.DcmiModule.Services
{

    /// <summary>
    /// Serves both the recovery-module contract, whose RecoverFromDevice starts a scan, and the
    /// photo service contract; both routes end in RecoverFromIOSBackup.
    /// </summary>
    public class DcmiService : IDcmiService, IRecoveryModule
    {
        private readonly IEventAggregator eventAggregator;
        private readonly ILoggerFacade logger;
        private readonly IApplicationSettings applicationSettings;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        /// <summary>
        /// Supplies CurrentDispatcher, through which every change to the folders, the buttons and
        /// the list views in this class is made.
        /// </summary>
        private readonly IRegionsService regionsService;
        /// <summary>
        /// Decides trial or full display for the limits in LicenseModeValidation and the final
        /// counts, and whether older backups are scanned too.
        /// </summary>
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;
        /// <summary>
        /// Backup file name that ConnectionString tries second, only when the file named by
        /// PhotosSqliteDbName is missing or empty.
        /// </summary>
        private const string PhotosSqliteDbNameIOS456 = "bedec6d42efe57123676bfa31e98ab68b713195f";
        /// <summary>
        /// Backup file name that ConnectionString tries first, through index 0 of SourceFilesName.
        /// </summary>
        private const string PhotosSqliteDbName = "12b144c0bd44f2b3dffd9186d3f9c05b917cee25";
        /// <summary>
        /// Null until the first RecoverFromIOSBackup, then replaced by fresh folders on each scan;
        /// ExportPhotoVideos reads all six, and only checks cameraRollPhotos for null because all
        /// six are created together.
        /// </summary>
        public DcmiFolder cameraRollPhotos, photoStreamPhotos, appPhotos, cameraRollVideos, photoStreamVideos, appVideos;
        /// <summary>
        /// Set by RecoverFromIOSBackup before any row is read, so ProcessDatabaseForDevice relies
        /// on a scan having started to have a button to enable.
        /// </summary>
        private IPhotosButtonView buttonPhotos;
        /// <summary>
        /// True once the photos button has been enabled in this scan, so later photos skip the
        /// EnableButton call; RecoverFromIOSBackup resets it to false.
        /// </summary>
        private bool buttonPhotosEnabled;
        private IVideosButtonView buttonVideos;
        private bool buttonVideosEnabled;
        /// <summary>
        /// Per-scan totals, zeroed by RecoverFromIOSBackup, raised in AddToFolderIfDoesNotExists,
        /// compared against the trial limits in LicenseModeValidation and written into the license
        /// text and scan report.
        /// </summary>
        private int retrievedPhotos, recoveredPhotos, retrievedVideos, recoveredVideos;

        /// <summary>
        /// Query for the layout that GetPhotoDBFileType reports as IOS7_V1, which it detects by a
        /// Z_8ASSETS table, the table joined here. Every asset query returns ZDIRECTORY, ZFILENAME,
        /// ZDATECREATED and ZMODIFICATIONDATE, so one reader loop serves them all. Each date is
        /// shifted by a fixed number of seconds and then turned into local date-time text by
        /// SQLite's unixepoch and localtime modifiers. DISTINCT drops rows that the join repeats.
        /// </summary>
        public string PhotosDBIOS7V1Stm = @"SELECT distinct(zgenericasset.Z_PK), zgenericasset.ZDIRECTORY, zgenericasset.ZFILENAME, DATETIME(zgenericasset.ZDATECREATED + 978307200, 'unixepoch', 'localtime') AS ZDATECREATED, DATETIME(zgenericasset.ZMODIFICATIONDATE + 978307200, 'unixepoch', 'localtime') AS ZMODIFICATIONDATE FROM ZGENERICASSET zgenericasset inner join Z_8ASSETS zassets on zgenericasset.Z_PK=zassets.Z_14ASSETS WHERE zgenericasset.ZFILENAME IS NOT NULL AND zgenericasset.ZDIRECTORY IS NOT NULL";

        /// <summary>
        /// Query for IOS7_V2, detected by a Z_11ASSETS table; it differs from the IOS7_V1 query
        /// only in the join table and its asset column.
        /// </summary>
        public string PhotosDBIOS7V2Stm = @"SELECT distinct(zgenericasset.Z_PK), zgenericasset.ZDIRECTORY, zgenericasset.ZFILENAME, DATETIME(zgenericasset.ZDATECREATED + 978307200, 'unixepoch', 'localtime') AS ZDATECREATED, DATETIME(zgenericasset.ZMODIFICATIONDATE + 978307200, 'unixepoch', 'localtime') AS ZMODIFICATIONDATE FROM ZGENERICASSET zgenericasset inner join Z_11ASSETS zassets on zgenericasset.Z_PK=zassets.Z_17ASSETS WHERE zgenericasset.ZFILENAME IS NOT NULL AND zgenericasset.ZDIRECTORY IS NOT NULL";

        /// <summary>
        /// Query for IOS7_V3, detected by a Z_6ASSETS table; otherwise the same as the other iOS 7
        /// queries.
        /// </summary>
        public string PhotosDBIOS7V3Stm = @"SELECT distinct(zgenericasset.Z_PK), zgenericasset.ZDIRECTORY, zgenericasset.ZFILENAME, DATETIME(zgenericasset.ZDATECREATED + 978307200, 'unixepoch', 'localtime') AS ZDATECREATED, DATETIME(zgenericasset.ZMODIFICATIONDATE + 978307200, 'unixepoch', 'localtime') AS ZMODIFICATIONDATE FROM ZGENERICASSET zgenericasset inner join Z_6ASSETS zassets on zgenericasset.Z_PK=zassets.Z_11ASSETS WHERE zgenericasset.ZFILENAME IS NOT NULL AND zgenericasset.ZDIRECTORY IS NOT NULL";

        /// <summary>
        /// Query for IOS8, detected by Z_16ASSETS; it also returns ZTRASHEDSTATE, which
        /// ProcessDatabaseForDevice reads only for IOS8 and IOS83.
        /// </summary>
        public string PhotosDBIOS8Stm = @"SELECT distinct(zgenericasset.Z_PK), zgenericasset.ZDIRECTORY, zgenericasset.ZFILENAME, zgenericasset.ZTRASHEDSTATE,DATETIME(zgenericasset.ZDATECREATED + 978307200, 'unixepoch', 'localtime') AS ZDATECREATED, DATETIME(zgenericasset.ZMODIFICATIONDATE + 978307200, 'unixepoch', 'localtime') AS ZMODIFICATIONDATE FROM ZGENERICASSET zgenericasset inner join Z_16ASSETS zassets on zgenericasset.Z_PK=zassets.Z_23ASSETS WHERE zgenericasset.ZFILENAME IS NOT NULL AND zgenericasset.ZDIRECTORY IS NOT NULL";

        /// <summary>
        /// Query for IOS83, detected by Z_17ASSETS; it has the same columns as the IOS8 query,
        /// including ZTRASHEDSTATE.
        /// </summary>
        public string PhotosDBIOS83Stm = @"SELECT distinct(zgenericasset.Z_PK), zgenericasset.ZDIRECTORY, zgenericasset.ZFILENAME, zgenericasset.ZTRASHEDSTATE,DATETIME(zgenericasset.ZDATECREATED + 978307200, 'unixepoch', 'localtime') AS ZDATECREATED, DATETIME(zgenericasset.ZMODIFICATIONDATE + 978307200, 'unixepoch', 'localtime') AS ZMODIFICATIONDATE FROM ZGENERICASSET zgenericasset inner join Z_17ASSETS zassets on zgenericasset.Z_PK=zassets.Z_24ASSETS WHERE zgenericasset.ZFILENAME IS NOT NULL AND zgenericasset.ZDIRECTORY IS NOT NULL";

        /// <summary>
        /// Query for the IOS456 layout, detected by a Photo table. It aliases that table's columns
        /// to the Z-prefixed names the reader loop expects, has no join and returns no
        /// ZTRASHEDSTATE.
        /// </summary>
        public string PhotosDBIOS6Stm = @"SELECT distinct(photo.primaryKey), photo.directory as ZDIRECTORY, photo.filename as ZFILENAME, DATETIME(photo.captureTime + 978307200, 'unixepoch', 'localtime') AS ZDATECREATED, DATETIME(photo.recordModDate + 978307200, 'unixepoch', 'localtime') AS ZMODIFICATIONDATE FROM Photo photo";

        /// <summary>
        /// Stores the injected services and subscribes ExportPhotoVideos to
        /// ExportPhotosVideosEvent, so an export request published through the aggregator reaches
        /// this instance.
        /// </summary>
        public DcmiService(IEventAggregator eventAggregator, ILoggerFacade logger, IApplicationSettings applicationSettings, IApplicationConfigurationLoader applicationConfigurationLoader, IRegionsService regionsService, IDeviceLicenseManagementService deviceLicenseManagementService)
        {
            this.logger = logger;
            this.eventAggregator = eventAggregator;
            this.regionsService = regionsService;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.deviceLicenseManagementService = deviceLicenseManagementService;
            string brand = this.applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;
            string uriFilePhotos = "/IPhoneRecovery.DcmiModule;component/Resources/"+brand+"_PHOTOS_small.png";
            string uriFileVideos = "/IPhoneRecovery.DcmiModule;component/Resources/" + brand + "_VIDEOS_small.png";
            string uriFileWhitePhotos = "/IPhoneRecovery.DcmiModule;component/Resources/" + brand + "_PHOTOS_white_small.png";
            string uriFileWhiteVideos = "/IPhoneRecovery.DcmiModule;component/Resources/" + brand + "_VIDEOS_white_small.png";
            BitmapImage buttonPhotosImage = new BitmapImage(new Uri(uriFilePhotos, UriKind.Relative));
            BitmapImage buttonVideosImage = new BitmapImage(new Uri(uriFileVideos, UriKind.Relative));
            BitmapImage buttonWhitePhotosImage = new BitmapImage(new Uri(uriFileWhitePhotos, UriKind.Relative));
            BitmapImage buttonWhiteVideosImage = new BitmapImage(new Uri(uriFileWhiteVideos, UriKind.Relative));

            eventAggregator.GetEvent<ExportPhotosVideosEvent>().Subscribe(ExportPhotoVideos);
        }

        /// <summary>
        /// Copies the files of the six folders into fixed subfolders of the export directory.
        /// Photos are copied when IsPhotosExport is set and videos when IsVideosExport is set; with
        /// OnlyTicked, only items whose IsChecked is true are copied. A subfolder is created only
        /// when it will receive at least one candidate. Items whose backup file is missing, or
        /// whose name yields no export path, are skipped without error.
        /// </summary>
        void ExportPhotoVideos(ExportPhotosVideosEvent exportPhotosVideosEvent)
        {
            // The folders read below are created by RecoverFromIOSBackup: before a scan there is
            // nothing to export. An empty or missing export directory exports nothing.
            if (cameraRollPhotos != null && !String.IsNullOrEmpty(exportPhotosVideosEvent.ExportDirectoryFullname))
            {
                DirectoryInfo rootDirectory = new DirectoryInfo(exportPhotosVideosEvent.ExportDirectoryFullname);
                // A missing export directory is not created here; the request then copies nothing.
                if (rootDirectory.Exists)
                {
                    //EXPORT OF CAMERA ROLL PHOTOS
                    List<Dcmi> cameraRollPhotosList = cameraRollPhotos.Dcmis.ToList();
                    // ToList made a separate list, so FindAll narrows only this copy and the
                    // folder's own collection is left as it is.
                    if (exportPhotosVideosEvent.OnlyTicked)
                    {
                        cameraRollPhotosList = cameraRollPhotosList.FindAll(p => p.IsChecked);
                    }
                    // Camera roll photos go to "Camera Roll Photos". The five blocks below repeat
                    // this pattern, each with its own folder, flag and subfolder name.
                    if (exportPhotosVideosEvent.IsPhotosExport && cameraRollPhotosList.Count > 0)
                    {
                        // CreateSubdirectory also returns a subfolder that already exists, so
                        // repeated exports write into the same place and rely on FreeCopyPath to
                        // keep earlier copies.
                        DirectoryInfo cameraRollPhotoRoot = rootDirectory.CreateSubdirectory("Camera Roll Photos");
                        if (cameraRollPhotoRoot.Exists)
                        {
                            foreach (Dcmi dcmi in cameraRollPhotosList)
                            {
                                // DcmiPath is the hashed backup file set during the scan; rows
                                // listed in the database whose file is not in the backup are
                                // skipped here.
                                FileInfo photoFileToCopy = new FileInfo(dcmi.DcmiPath);
                                if (photoFileToCopy.Exists) {
                                    // DcmiName holds the database file name, so the export gets a
                                    // readable name instead of the hashed name under which the
                                    // file sits in the backup.
                                    string expPat = ExportFilePath(cameraRollPhotoRoot, dcmi.DcmiName);
                                    if (expPat == null) continue;
                                    FileInfo expFile = new FileInfo(expPat);
                                    // A name already present gets the first free "(n)" after its
                                    // extension, e.g. "IMG_0001.JPG(1)", then "IMG_0001.JPG(2)", so
                                    // no earlier copy with the same name is replaced.
                                    if (expFile.Exists) {
                                        expPat = FreeCopyPath(expPat);
                                        // FreeCopyPath returned a name that had no file when it
                                        // was checked, so overwriting can only affect a file
                                        // created after that check.
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    } else {
                                        // The target was absent at the check; the overwrite flag
                                        // keeps File.Copy from throwing IOException if a file
                                        // appears there before the copy.
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    }
                                }
                            }
                        }
                    }

                    //EXPORT OF PHOTO STREAM PHOTOS
                    List<Dcmi> photoStreamPhotosList = photoStreamPhotos.Dcmis.ToList();
                    if (exportPhotosVideosEvent.OnlyTicked)
                    {
                        photoStreamPhotosList = photoStreamPhotosList.FindAll(p => p.IsChecked);
                    }
                    if (exportPhotosVideosEvent.IsPhotosExport && photoStreamPhotosList.Count > 0)
                    {
                        // Photo stream photos, including rows from PhotoData/Sync that the scan
                        // filed here, go to "Photo Stream".
                        DirectoryInfo photoStreamPhotoRoot = rootDirectory.CreateSubdirectory("Photo Stream");
                        if (photoStreamPhotoRoot.Exists)
                        {
                            foreach (Dcmi dcmi in photoStreamPhotosList)
                            {
                                FileInfo photoFileToCopy = new FileInfo(dcmi.DcmiPath);
                                if (photoFileToCopy.Exists) {
                                    string expPat = ExportFilePath(photoStreamPhotoRoot, dcmi.DcmiName);
                                    if (expPat == null) continue;
                                    FileInfo expFile = new FileInfo(expPat);
                                    if (expFile.Exists) {
                                        expPat = FreeCopyPath(expPat);
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    } else {
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    }
                                }
                            }
                        }
                    }

                    //EXPORT OF APP PHOTOS
                    List<Dcmi> appPhotosList = appPhotos.Dcmis.ToList();
                    if (exportPhotosVideosEvent.OnlyTicked)
                    {
                        appPhotosList = appPhotosList.FindAll(p => p.IsChecked);
                    }
                    if (exportPhotosVideosEvent.IsPhotosExport && appPhotosList.Count > 0)
                    {
                        // App photos go to "Apps Photos", which differs from the folder's display
                        // name "App Photos".
                        DirectoryInfo appPhotoRoot = rootDirectory.CreateSubdirectory("Apps Photos");
                        if (appPhotoRoot.Exists)
                        {
                            foreach (Dcmi dcmi in appPhotosList)
                            {
                                FileInfo photoFileToCopy = new FileInfo(dcmi.DcmiPath);
                                if (photoFileToCopy.Exists) {
                                    string expPat = ExportFilePath(appPhotoRoot, dcmi.DcmiName);
                                    if (expPat == null) continue;
                                    FileInfo expFile = new FileInfo(expPat);
                                    if (expFile.Exists) {
                                        expPat = FreeCopyPath(expPat);
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    } else {
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    }
                                }
                            }
                        }
                    }

                    //EXPORT VIDEOS

                    //EXPORT OF CAMERA ROLL VIDEOS
                    List<Dcmi> cameraRollVideosList = cameraRollVideos.Dcmis.ToList();
                    if (exportPhotosVideosEvent.OnlyTicked)
                    {
                        cameraRollVideosList = cameraRollVideosList.FindAll(p => p.IsChecked);
                    }
                    // Video blocks check IsVideosExport instead of IsPhotosExport; otherwise they
                    // copy just as the photo blocks do.
                    if (exportPhotosVideosEvent.IsVideosExport && cameraRollVideosList.Count > 0)
                    {
                        DirectoryInfo cameraRollVideosRoot = rootDirectory.CreateSubdirectory("Camera Roll Videos");
                        if (cameraRollVideosRoot.Exists)
                        {
                            foreach (Dcmi dcmi in cameraRollVideosList)
                            {
                                FileInfo videoFileToCopy = new FileInfo(dcmi.DcmiPath);
                                if (videoFileToCopy.Exists) {
                                    string expPat = ExportFilePath(cameraRollVideosRoot, dcmi.DcmiName);
                                    if (expPat == null) continue;
                                    FileInfo expFile = new FileInfo(expPat);
                                    if (expFile.Exists) {
                                        expPat = FreeCopyPath(expPat);
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    } else {
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    }
                                }
                            }
                        }
                    }

                    //EXPORT OF PHOTO STREAM VIDEOS
                    List<Dcmi> photoStreamVideosList = photoStreamVideos.Dcmis.ToList();
                    if (exportPhotosVideosEvent.OnlyTicked)
                    {
                        photoStreamVideosList = photoStreamVideosList.FindAll(p => p.IsChecked);
                    }
                    if (exportPhotosVideosEvent.IsVideosExport && photoStreamVideosList.Count > 0)
                    {
                        // Photo stream videos get their own "Photo Stream Videos" subfolder, apart
                        // from the photo stream photos.
                        DirectoryInfo photoStreamVideosRoot = rootDirectory.CreateSubdirectory("Photo Stream Videos");
                        if (photoStreamVideosRoot.Exists)
                        {
                            foreach (Dcmi dcmi in photoStreamVideosList)
                            {
                                FileInfo videoFileToCopy = new FileInfo(dcmi.DcmiPath);
                                if (videoFileToCopy.Exists) {
                                    string expPat = ExportFilePath(photoStreamVideosRoot, dcmi.DcmiName);
                                    if (expPat == null) continue;
                                    FileInfo expFile = new FileInfo(expPat);
                                    if (expFile.Exists) {
                                        expPat = FreeCopyPath(expPat);
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    } else {
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    }
                                }
                            }
                        }
                    }

                    //EXPORT OF APP VIDEOS
                    List<Dcmi> appVideosList = appVideos.Dcmis.ToList();
                    if (exportPhotosVideosEvent.OnlyTicked)
                    {
                        appVideosList = appVideosList.FindAll(p => p.IsChecked);
                    }
                    if (exportPhotosVideosEvent.IsVideosExport && appVideosList.Count > 0)
                    {
                        // App videos go to "Apps Videos"; this is the last group, after which the
                        // handler ends.
                        DirectoryInfo appVideoRoot = rootDirectory.CreateSubdirectory("Apps Videos");
                        if (appVideoRoot.Exists)
                        {
                            foreach (Dcmi dcmi in appVideosList)
                            {
                                FileInfo photoFileToCopy = new FileInfo(dcmi.DcmiPath);
                                if (photoFileToCopy.Exists) {
                                    string expPat = ExportFilePath(appVideoRoot, dcmi.DcmiName);
                                    if (expPat == null) continue;
                                    FileInfo expFile = new FileInfo(expPat);
                                    if (expFile.Exists) {
                                        expPat = FreeCopyPath(expPat);
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    } else {
                                        File.Copy(dcmi.DcmiPath, expPat, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds the export target from a database file name. Path.GetFileName keeps only the last
        /// segment, so "DCIM/100APPLE/IMG_0001.JPG" becomes "&lt;root&gt;\IMG_0001.JPG". The method
        /// returns null when no file name is left, as with a name ending in a separator, or when
        /// the resolved full path does not begin with the root plus one separator, compared without
        /// regard to case. Every caller skips the item on null.
        /// </summary>
        private static string ExportFilePath(DirectoryInfo exportRoot, string dcmiName)
        {
            string fileName = Path.GetFileName(dcmiName);
            if (String.IsNullOrEmpty(fileName)) return null;
            string fullPath = Path.GetFullPath(Path.Combine(exportRoot.FullName, fileName));
            // Trimming and then adding one separator makes "C:\Out" and "C:\Out\" give the same
            // prefix, and keeps a sibling folder such as "C:\Outer" from passing the prefix test.
            string rootPath = exportRoot.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase)) return null;
            return fullPath;
        }

        /// <summary>
        /// The path with the first "(n)" suffix, counting from 1, that names no existing file.
        /// </summary>
        private static string FreeCopyPath(string path)
        {
            // The loop has no upper bound and each taken suffix costs one File.Exists probe, so
            // with "a.JPG(1)" and "a.JPG(2)" present the call makes three probes and returns
            // "a.JPG(3)".
            int copy = 1;
            while (File.Exists(path + "(" + copy + ")"))
                copy++;
            return path + "(" + copy + ")";
        }

        #region Methods from interface IRecoveryModule
        /// <summary>
        /// Entry point the recovery-module framework calls to run this module's scan; it passes its
        /// arguments through to RecoverFromIOSBackup.
        /// </summary>
        public void RecoverFromDevice(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
           RecoverFromIOSBackup(ref device, ref sender, runRecoveryAlgorithm);
        }
        #endregion

        #region Methods from public interface IDcmiService

        /// <summary>
        /// Returns a SQLite connection string for the first database file that exists with a
        /// non-zero length, trying index 0 of SourceFilesName and then index 1. It returns null
        /// when neither qualifies, and ProcessDatabaseForDevice then adds nothing for that backup.
        /// </summary>
        public string ConnectionString(ref IDeviceInfo device)
        {
            string fullPath = ConnectionFileFullPath(ref device);
            FileInfo file = new FileInfo(fullPath);
            if (file.Exists && file.Length > 0)
            {
                return "data source=" + fullPath;
            }
            fullPath = ConnectionFileOldFullPath(ref device);
            file = new FileInfo(fullPath);
            if (file.Exists && file.Length > 0)
            {
                return "data source=" + fullPath;
            }
            return null;
        }

        /// <summary>
        /// Joins the backup folder with the first name of SourceFilesName, the file
        /// ConnectionString prefers.
        /// </summary>
        public string ConnectionFileFullPath(ref IDeviceInfo device)
        {
            return Path.Combine(device.BackupLocation, this.SourceFilesName(ref device)[0]);
        }

        /// <summary>
        /// Joins the backup folder with the second name of SourceFilesName, the fallback file in
        /// ConnectionString.
        /// </summary>
        public string ConnectionFileOldFullPath(ref IDeviceInfo device)
        {
            return Path.Combine(device.BackupLocation, this.SourceFilesName(ref device)[1]);
        }

        /// <summary>
        /// The order of this array sets the preference in ConnectionString: index 0 is tried first.
        /// </summary>
        public string[] SourceFilesName(ref IDeviceInfo device)
        {
            return new string[] { PhotosSqliteDbName, PhotosSqliteDbNameIOS456 };
        }

        /// <summary>
        /// Detects the database layout by looking in sqlite_master for one table per layout in a
        /// fixed order: Z_8ASSETS gives IOS7_V1, Z_11ASSETS gives IOS7_V2, Z_6ASSETS gives IOS7_V3,
        /// Z_16ASSETS gives IOS8, Z_17ASSETS gives IOS83 and Photo gives IOS456. The first match
        /// wins, so a file holding both Z_8ASSETS and Z_16ASSETS counts as IOS7_V1. Each result
        /// selects the query that joins the same table. UNKNOWN means no table matched.
        /// </summary>
        public PhotoDbFileType GetPhotoDBFileType(SQLiteConnection connection)
        {
            string photosDBIOS7V1TablesStm = @"SELECT name FROM sqlite_master WHERE type='table' AND name='Z_6ASSETS'";
            string photosDBIOS7V2TablesStm = @"SELECT name FROM sqlite_master WHERE type='table' AND name='Z_8ASSETS'";
            string photosDBIOS7V3TablesStm = @"SELECT name FROM sqlite_master WHERE type='table' AND name='Z_11ASSETS'";
            string photosDBIOS8TablesStm = @"SELECT name FROM sqlite_master WHERE type='table' AND name='Z_16ASSETS'";
            string photosDBIOS83TablesStm = @"SELECT name FROM sqlite_master WHERE type='table' AND name='Z_17ASSETS'";
            string photosDBIOS456TablesStm = @"SELECT name FROM sqlite_master WHERE type='table' AND name='Photo'";

            // One command is reused for all probes; each reader is disposed by its using block
            // before the command text changes.
            using (SQLiteCommand photosDBIOS7V1StmReader = new SQLiteCommand(connection))
            {
                photosDBIOS7V1StmReader.CommandText = photosDBIOS7V2TablesStm;
                photosDBIOS7V1StmReader.Prepare();
                using (SQLiteDataReader iosV1DataReader = photosDBIOS7V1StmReader.ExecuteReader())
                {
                    if (iosV1DataReader.Read())
                    {
                        // The read value is discarded; only whether a row came back decides the
                        // layout.
                        iosV1DataReader.GetStringOrEmpty("name");
                        return PhotoDbFileType.IOS7_V1;
                    }
                }

                photosDBIOS7V1StmReader.CommandText = photosDBIOS7V3TablesStm;
                photosDBIOS7V1StmReader.Prepare();
                using (SQLiteDataReader iosV2DataReader = photosDBIOS7V1StmReader.ExecuteReader())
                {
                    if (iosV2DataReader.Read())
                    {
                        iosV2DataReader.GetStringOrEmpty("name");
                        return PhotoDbFileType.IOS7_V2;
                    }
                }

                photosDBIOS7V1StmReader.CommandText = photosDBIOS7V1TablesStm;
                photosDBIOS7V1StmReader.Prepare();
                using (SQLiteDataReader iosV3DataReader = photosDBIOS7V1StmReader.ExecuteReader())
                {
                    if (iosV3DataReader.Read())
                    {
                        iosV3DataReader.GetStringOrEmpty("name");
                        return PhotoDbFileType.IOS7_V3;
                    }
                }

                photosDBIOS7V1StmReader.CommandText = photosDBIOS8TablesStm;
                photosDBIOS7V1StmReader.Prepare();
                using (SQLiteDataReader iosV8DataReader = photosDBIOS7V1StmReader.ExecuteReader())
                {
                    if (iosV8DataReader.Read())
                    {
                        iosV8DataReader.GetStringOrEmpty("name");
                        return PhotoDbFileType.IOS8;
                    }
                }

                photosDBIOS7V1StmReader.CommandText = photosDBIOS83TablesStm;
                photosDBIOS7V1StmReader.Prepare();
                using (SQLiteDataReader iosV83DataReader = photosDBIOS7V1StmReader.ExecuteReader())
                {
                    if (iosV83DataReader.Read())
                    {
                        iosV83DataReader.GetStringOrEmpty("name");
                        return PhotoDbFileType.IOS83;
                    }
                }

                photosDBIOS7V1StmReader.CommandText = photosDBIOS456TablesStm;
                photosDBIOS7V1StmReader.Prepare();
                using (SQLiteDataReader ios456DataReader = photosDBIOS7V1StmReader.ExecuteReader())
                {
                    if (ios456DataReader.Read())
                    {
                        ios456DataReader.GetStringOrEmpty("name");
                        return PhotoDbFileType.IOS456;
                    }
                }

            }
            return PhotoDbFileType.UNKNOWN;
        }

        /// <summary>
        /// Reads every asset row of one backup's photo database and files it into the scan's
        /// folders. The connection string comes from ConnectionString and the query from
        /// GetPhotoDBFileType. Each row yields a backup file path, a thumbnail from
        /// ResolveThumbnailPath and a folder chosen by file type and directory prefix. With
        /// checkIfDcmiAlreadyExists, rows already present in a folder are skipped and new ones are
        /// marked recovered. The method needs RecoverFromIOSBackup to have created the folders and
        /// fetched the buttons first.
        /// </summary>
        public void ProcessDatabaseForDevice(ref IDeviceInfo device,ref BackgroundWorker sender, bool checkIfDcmiAlreadyExists)
        {
            string connectionString = this.ConnectionString(ref device);
                // No usable database file means this backup adds nothing and changes no counter.
                if (connectionString == null)
                {
                    return;
                }
                using (SQLiteConnection connection = new SQLiteConnection(connectionString))
                {
                    connection.Open();
                        
                    using (SQLiteCommand stm = new SQLiteCommand(connection))
                    {
                        string photosDBStr = string.Empty;
                        // Detection runs on the same open connection before the asset query is
                        // prepared.
                        PhotoDbFileType typeOfDatabase = GetPhotoDBFileType(connection);
                        // An unknown layout ends the call before any row is read.
                        if (typeOfDatabase.Equals(PhotoDbFileType.UNKNOWN))
                            return;

                        // GetPhotoDBFileType can return only these six types besides UNKNOWN,
                        // which returned above, so photosDBStr always receives one of the six
                        // queries.
                        if (typeOfDatabase.Equals(PhotoDbFileType.IOS456))
                            photosDBStr = this.PhotosDBIOS6Stm;
                        else if (typeOfDatabase.Equals(PhotoDbFileType.IOS7_V1))
                            photosDBStr = this.PhotosDBIOS7V1Stm;
                        else if (typeOfDatabase.Equals(PhotoDbFileType.IOS7_V2))
                            photosDBStr = this.PhotosDBIOS7V2Stm;
                        else if (typeOfDatabase.Equals(PhotoDbFileType.IOS7_V3))
                            photosDBStr = this.PhotosDBIOS7V3Stm;
                        else if (typeOfDatabase.Equals(PhotoDbFileType.IOS8))
                            photosDBStr = this.PhotosDBIOS8Stm;
                        else if (typeOfDatabase.Equals(PhotoDbFileType.IOS83))
                            photosDBStr = this.PhotosDBIOS83Stm;

                        stm.CommandText = photosDBStr;
                        stm.Prepare();

                        using (SQLiteDataReader reader = stm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Cancelling stops the loop between rows; items already filed stay
                                // in the folders and counters, and the caller goes on to its final
                                // step.
                                if (sender.CancellationPending)
                                    break;

                                Dcmi dcmi = new Dcmi()
                                {
                                    ZDirecotry = reader.GetStringOrEmpty("ZDIRECTORY"),
                                    ZFilename = reader.GetStringOrEmpty("ZFILENAME")
                                };

                                // The raw file name doubles as the display and export name; the
                                // directory stays in ZDirecotry for the path building below.
                                dcmi.DcmiName = dcmi.ZFilename;

                                // IOS8 and IOS83 databases set Recovered from ZTRASHEDSTATE here;
                                // a null column leaves it unchanged.
                                if (typeOfDatabase.Equals(PhotoDbFileType.IOS8) || typeOfDatabase.Equals(PhotoDbFileType.IOS83))
                                {
                                    bool? trashedState = reader.GetBooleanOrNull("ZTRASHEDSTATE");
                                    if(trashedState.HasValue)
                                        dcmi.Recovered =trashedState.Value;
                                }

                                // A null date leaves Created unset. A date equal to
                                // DateUtils.IOSDateTimeOffset or DateUtils.UnixDateTimeOffset is
                                // treated as no date and shown as StringUtils.EmptyStringDefault.
                                DateTime? createdDateTime = reader.GetDateTimeOrNull("ZDATECREATED");
                                if (createdDateTime.HasValue)
                                {
                                    if (!createdDateTime.Value.Equals(DateUtils.IOSDateTimeOffset) && !createdDateTime.Value.Equals(DateUtils.UnixDateTimeOffset))
                                        dcmi.Created = DateUtils.DateTimeToString(createdDateTime.Value);
                                    else
                                        dcmi.Created = StringUtils.EmptyStringDefault;
                                }
                                
                                // Modified follows the same rule as Created: null leaves it unset
                                // and either DateUtils offset gives the empty default.
                                DateTime? modifiedDateTime = reader.GetDateTimeOrNull("ZMODIFICATIONDATE");
                                if (modifiedDateTime.HasValue)
                                {
                                    if (!modifiedDateTime.Value.Equals(DateUtils.IOSDateTimeOffset) && !modifiedDateTime.Value.Equals(DateUtils.UnixDateTimeOffset))
                                        dcmi.Modified = DateUtils.DateTimeToString(modifiedDateTime.Value);
                                    else
                                        dcmi.Modified = StringUtils.EmptyStringDefault;
                                }

                                    // The domain prefix enters the hashed backup path:
                                    // "MediaDomain-Media/" for IOS456 databases and
                                    // "CameraRollDomain-Media/" for all the others.
                                    string fileDomain=string.Empty;
                                    if(typeOfDatabase.Equals(PhotoDbFileType.IOS456))
                                        fileDomain = "MediaDomain-Media/";
                                    else
                                        fileDomain = "CameraRollDomain-Media/";                                                                     

                                    // Files that VideoUtils.IsKnownVideoFormat accepts become
                                    // videos, and all other files become photos. The directory
                                    // prefix then picks camera roll, photo stream or apps.
                                    if (VideoUtils.IsKnownVideoFormat(dcmi.ZFilename))
                                    {
                                        if (dcmi.ZDirecotry.StartsWith("DCIM"))
                                        {
                                            // The backup file is looked up under the SHA-1 hash of
                                            // domain, directory and name. For example, an IOS8 row
                                            // with ZDIRECTORY "DCIM/100APPLE" and ZFILENAME
                                            // "IMG_0001.MOV" hashes
                                            // "CameraRollDomain-Media/DCIM/100APPLE/IMG_0001.MOV".
                                            dcmi.DcmiPath = Path.Combine(device.BackupLocation, SHA1Util.SHA1HashStringForUTF8String(fileDomain+dcmi.ZDirecotry + "/" + dcmi.ZFilename));
                                            dcmi.DcmiThumbnailPath = ResolveThumbnailPath(typeOfDatabase, dcmi.ZFilename, dcmi.ZDirecotry, device.BackupLocation, true, dcmi.DcmiPath);
                                            AddToFolderIfDoesNotExists(cameraRollVideos, dcmi, checkIfDcmiAlreadyExists);
                                        }
                                        else if (dcmi.ZDirecotry.StartsWith("PhotoStreamsData"))
                                        {
                                            // Photo stream paths always use "MediaDomain-Media/",
                                            // whatever the database layout.
                                            dcmi.DcmiPath = Path.Combine(device.BackupLocation, SHA1Util.SHA1HashStringForUTF8String("MediaDomain-Media/" + dcmi.ZDirecotry + "/" + dcmi.ZFilename));
                                            dcmi.DcmiThumbnailPath = ResolveThumbnailPath(typeOfDatabase, dcmi.ZFilename, dcmi.ZDirecotry, device.BackupLocation, true, dcmi.DcmiPath);
                                            AddToFolderIfDoesNotExists(photoStreamVideos, dcmi, checkIfDcmiAlreadyExists);
                                        }
                                        else
                                        {
                                            // Videos from any other directory go to the App Videos
                                            // folder.
                                            dcmi.DcmiPath = Path.Combine(device.BackupLocation, SHA1Util.SHA1HashStringForUTF8String(fileDomain + dcmi.ZDirecotry + "/" + dcmi.ZFilename));
                                            dcmi.DcmiThumbnailPath = ResolveThumbnailPath(typeOfDatabase, dcmi.ZFilename, dcmi.ZDirecotry, device.BackupLocation, true, dcmi.DcmiPath);
                                            AddToFolderIfDoesNotExists(appVideos, dcmi, checkIfDcmiAlreadyExists);
                                        }      
                                        // The button is enabled through the dispatcher for the
                                        // first video of a scan only; the flag stops later rows
                                        // from repeating the call.
                                        regionsService.CurrentDispatcher.Invoke(() =>
                                        {
                                            if (!this.buttonVideosEnabled)
                                            {
                                                this.buttonVideos.EnableButton();
                                                this.buttonVideosEnabled = true;
                                            }
                                        });              
                                    }
                                    else
                                    {
                                        if (dcmi.ZDirecotry.StartsWith("DCIM"))
                                        {
                                            dcmi.DcmiPath = Path.Combine(device.BackupLocation, SHA1Util.SHA1HashStringForUTF8String(fileDomain + dcmi.ZDirecotry + "/" + dcmi.ZFilename));
                                            dcmi.DcmiThumbnailPath = this.ResolveThumbnailPath(typeOfDatabase, dcmi.ZFilename, dcmi.ZDirecotry, device.BackupLocation, false, dcmi.DcmiPath);
                                            AddToFolderIfDoesNotExists(cameraRollPhotos, dcmi, checkIfDcmiAlreadyExists);
                                        }
                                        else if (dcmi.ZDirecotry.StartsWith("PhotoStreamsData"))
                                        {
                                            dcmi.DcmiPath = Path.Combine(device.BackupLocation, SHA1Util.SHA1HashStringForUTF8String("MediaDomain-Media/" + dcmi.ZDirecotry + "/" + dcmi.ZFilename));
                                            dcmi.DcmiThumbnailPath = this.ResolveThumbnailPath(typeOfDatabase, dcmi.ZFilename, dcmi.ZDirecotry, device.BackupLocation, false, dcmi.DcmiPath);
                                            AddToFolderIfDoesNotExists(photoStreamPhotos, dcmi, checkIfDcmiAlreadyExists);
                                        }
                                        else if (dcmi.ZDirecotry.StartsWith("PhotoData/Sync"))
                                        {
                                            // Rows under PhotoData/Sync ignore their own
                                            // directory: the file is looked up as DCIM/100APPLE
                                            // plus the file name in the layout's domain, yet it is
                                            // filed under photo stream photos.
                                            dcmi.DcmiPath = Path.Combine(device.BackupLocation, SHA1Util.SHA1HashStringForUTF8String(fileDomain + "DCIM/100APPLE/" + dcmi.ZFilename));
                                            string thumbnailPath = ResolveThumbnailPath(typeOfDatabase, dcmi.ZFilename, dcmi.ZDirecotry, device.BackupLocation, false, dcmi.DcmiPath);

                                            // When the usual thumbnail layout finds nothing,
                                            // non-IOS456 databases retry with the SPECIAL layout,
                                            // which looks under PhotoData/Thumbnails/V2 in the
                                            // camera roll domain.
                                            if(!new FileInfo(thumbnailPath).Exists && !typeOfDatabase.Equals(PhotoDbFileType.IOS456))
                                                thumbnailPath = ResolveThumbnailPath(PhotoDbFileType.SPECIAL, dcmi.ZFilename, dcmi.ZDirecotry, device.BackupLocation, false, dcmi.DcmiPath);

                                            dcmi.DcmiThumbnailPath= thumbnailPath;                                          

                                            AddToFolderIfDoesNotExists(photoStreamPhotos, dcmi, checkIfDcmiAlreadyExists);
                                        }
                                        else
                                        {
                                            // Photos from any other directory go to the App Photos
                                            // folder.
                                            dcmi.DcmiPath = Path.Combine(device.BackupLocation, SHA1Util.SHA1HashStringForUTF8String(fileDomain + dcmi.ZDirecotry + "/" + dcmi.ZFilename));
                                            dcmi.DcmiThumbnailPath = this.ResolveThumbnailPath(typeOfDatabase, dcmi.ZFilename, dcmi.ZDirecotry, device.BackupLocation, false, dcmi.DcmiPath);
                                            AddToFolderIfDoesNotExists(appPhotos, dcmi, checkIfDcmiAlreadyExists);
                                        }
                                        // As with videos, the photos button is enabled through the
                                        // dispatcher only for the first photo of a scan.
                                        regionsService.CurrentDispatcher.Invoke(() =>
                                        {
                                            if (!this.buttonPhotosEnabled)
                                            {
                                                this.buttonPhotos.EnableButton();
                                                this.buttonPhotosEnabled = true;
                                            }
                                        });
                                    }
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Finds a thumbnail for one asset by hashing candidate backup paths and taking the first
        /// that exists. It tries 5003.JPG, 5004.JPG, 5005.JPG and 5002.JPG in a folder named after
        /// the file, then a .THM file beside it. When none exists, a video gets the packaged
        /// placeholder image and a photo uses its own backup file.
        /// </summary>
        public string ResolveThumbnailPath(PhotoDbFileType type, string filename, string directory, string backupLocation, bool isVideo, string dcmiPath)
        {
            string pathFileDomain = string.Empty;
            string pathFolder = string.Empty;

            // IOS456 and SPECIAL both look under PhotoData/Thumbnails/V2 but in different domains;
            // every other type looks under PhotoData/100APPLE in the camera roll domain.
            if (type.Equals(PhotoDbFileType.IOS456))
            {
                pathFileDomain = "MediaDomain-Media/";
                pathFolder = "PhotoData/Thumbnails/V2/";
            }
            else if (type.Equals(PhotoDbFileType.SPECIAL))
            {
                pathFileDomain = "CameraRollDomain-Media/";
                pathFolder = "PhotoData/Thumbnails/V2/";
            }
            else
            {
                pathFileDomain = "CameraRollDomain-Media/";
                pathFolder = "PhotoData/100APPLE/";
            }

            // For example, an IOS8 row with directory "DCIM/100APPLE" and file "IMG_0001.JPG"
            // first hashes
            // "CameraRollDomain-Media/PhotoData/100APPLE/DCIM/100APPLE/IMG_0001.JPG/5003.JPG".
            string lookupThumbnailPath = Path.Combine(backupLocation, SHA1Util.SHA1HashStringForUTF8String(pathFileDomain + pathFolder + directory + "/" + filename + "/5003.JPG"));
            if (!new FileInfo(lookupThumbnailPath).Exists)
                lookupThumbnailPath = Path.Combine(backupLocation, SHA1Util.SHA1HashStringForUTF8String(pathFileDomain + pathFolder + directory + "/" + filename + "/5004.JPG"));
            if (!new FileInfo(lookupThumbnailPath).Exists)
                lookupThumbnailPath = Path.Combine(backupLocation, SHA1Util.SHA1HashStringForUTF8String(pathFileDomain + pathFolder + directory + "/" + filename + "/5005.JPG"));
            if (!new FileInfo(lookupThumbnailPath).Exists)
                lookupThumbnailPath = Path.Combine(backupLocation, SHA1Util.SHA1HashStringForUTF8String(pathFileDomain + pathFolder + directory + "/" + filename + "/5002.JPG"));
            // The .THM candidate keeps the name up to and including its first dot, so
            // "IMG_0001.MOV" becomes "IMG_0001.THM". A name without a dot gives IndexOf -1 and an
            // empty prefix, leaving just "THM".
            if (!new FileInfo(lookupThumbnailPath).Exists)
                if (!new FileInfo(lookupThumbnailPath).Exists)
                    lookupThumbnailPath = Path.Combine(backupLocation, SHA1Util.SHA1HashStringForUTF8String(pathFileDomain + pathFolder + directory + "/" + filename.Substring(0,filename.IndexOf('.')+1) + "THM"));


            // The video placeholder is a relative pack path into this assembly, whereas a photo
            // without a thumbnail shows its full backup file.
            if (!new FileInfo(lookupThumbnailPath).Exists)
            {
                if (isVideo) lookupThumbnailPath = "/IPhoneRecovery.DcmiModule;component/Resources/video-thumbnail.png";
                else lookupThumbnailPath = dcmiPath;
            }

            return lookupThumbnailPath;
        }

        /// <summary>
        /// Applies the trial limits to one item whose counter has already been raised. In TRIAL
        /// mode, an item past the limit gets the trial placeholder as its thumbnail and returns
        /// without setting IsVisible. Every other item, and every item in any other mode, is made
        /// visible.
        /// </summary>
        void LicenseModeValidation(ref DcmiFolder folder, ref Dcmi dcmi)
        {
            if (this.deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.TRIAL))
            {
                if (folder.IsVideosFolder)
                {
                    // The counters already include this item. The 21st retrieved video makes
                    // retrievedVideos 21, which is over 20, so it gets the placeholder. The first
                    // recovered video makes recoveredVideos 1, which is not over 1, so it stays
                    // visible; the second does not. These limits match the caps of 20 and 1 in
                    // RecoverFromIOSBackup.
                    if ((!dcmi.Recovered && this.retrievedVideos > 20)
                        ||
                        (dcmi.Recovered && this.recoveredVideos > 1)) 
                    {
                        dcmi.DcmiThumbnailPath = @"pack://application:,,,/IPhoneRecovery.DcmiModule;component/Resources/thumb-trial.png";
                        return;
                    }
                }
                if (!folder.IsVideosFolder)
                {
                    if ((!dcmi.Recovered && this.retrievedPhotos > 20)
                        ||
                        (dcmi.Recovered && this.recoveredPhotos > 1))
                    {
                        dcmi.DcmiThumbnailPath = @"pack://application:,,,/IPhoneRecovery.DcmiModule;component/Resources/thumb-trial.png";
                        return;
                    }
                }
                // Reached only when the item is within the limits for its folder kind.
                dcmi.IsVisible = true;
            }
            else
            {
                dcmi.IsVisible = true;
            }
        }

        /// <summary>
        /// Counts one item, applies the trial limits and adds it to a folder through the
        /// dispatcher. With the duplicate check, an item that IsEquals matches in the folder is
        /// dropped without being counted; a new one is marked recovered and put first. Without the
        /// check, recovered items go first and others are appended. The check scans the whole
        /// folder for each call.
        /// </summary>
        void AddToFolderIfDoesNotExists(DcmiFolder folder, Dcmi dcmi, bool checkIfDcmiAlreadyExists)
        {
            if (checkIfDcmiAlreadyExists)
            {
                bool exists = false;
                foreach (Dcmi insertedDcmi in folder.Dcmis)
                {
                    if (insertedDcmi.IsEquals(dcmi))
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    // A new item found only in an older backup is treated as recovered, and the
                    // folder is flagged as holding such items before the counters below read the
                    // flag.
                    dcmi.Recovered = true;
                    folder.ContainsDeletedDcmis = true;

                    if (folder.IsVideosFolder)
                    {
                         if (dcmi.Recovered)
                            this.recoveredVideos++;
                    else
                            this.retrievedVideos++;
                    }
                    else
                    {
                        if (dcmi.Recovered)
                            this.recoveredPhotos++;
                        else
                            this.retrievedPhotos++;
                    }

                    // The counter for this item is raised before validation, so the limit test
                    // includes the item itself.
                    LicenseModeValidation(ref folder, ref dcmi);

                    // Recovered items from older backups go to the top of the folder, ahead of the
                    // current backup's rows.
                    regionsService.CurrentDispatcher.Invoke(() =>
                    {
                        folder.Dcmis.Insert(0, dcmi);
                    });
                }
            }
            else
            {
                // Current-backup path: Recovered stays false unless an IOS8 or IOS83 trashed state
                // set it, and only recovered items flag the folder.
                if (folder.IsVideosFolder)
                {
                    if (dcmi.Recovered)
                    {
                        this.recoveredVideos++;
                        folder.ContainsDeletedDcmis = true;
                    }
                    else
                        this.retrievedVideos++;
                }
                else
                {
                    if (dcmi.Recovered)
                    {
                        this.recoveredPhotos++;
                        folder.ContainsDeletedDcmis = true;
                    }
                    else
                        this.retrievedPhotos++;
                }

                LicenseModeValidation(ref folder, ref dcmi);

                // Putting recovered items first keeps them at the top while the other rows keep
                // database order below them.
                regionsService.CurrentDispatcher.Invoke(() =>
                {
                    if (dcmi.Recovered)
                        folder.Dcmis.Insert(0, dcmi);
                    else
                        folder.Dcmis.Add(dcmi);
                });
            }
        }

        #endregion

        #region Methods from public interface IDcmiService

        /// <summary>
        /// Runs one full scan. It zeroes the counters, fetches the list view models and buttons,
        /// creates six fresh folders and adds them to the lists. It reads the current backup
        /// without the duplicate check and, when recovering from a device, older backups of the
        /// same device with it. At the end it sets the buttons, the license text and the report
        /// entries. Folders are appended, not replaced, so ClearViewModel is what empties the lists
        /// between scans.
        /// </summary>
        public void RecoverFromIOSBackup(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            // Zeroing here makes the counts, the trial limits and the report cover only this scan.
            this.retrievedPhotos = 0;
            this.recoveredPhotos = 0;
            this.retrievedVideos = 0;
            this.recoveredVideos = 0;

            IPhotosListViewModel modelPhotos = ServiceLocator.Current.GetInstance<IPhotosListViewModel>();
            IVideosListViewModel modelVideos = ServiceLocator.Current.GetInstance<IVideosListViewModel>();

            // The button views come from the service locator and are stored for
            // ProcessDatabaseForDevice, which enables them as the first items arrive.
            this.buttonPhotos = ServiceLocator.Current.GetInstance<IPhotosButtonView>();
            this.buttonPhotosEnabled = false;

            this.buttonVideos = ServiceLocator.Current.GetInstance<IVideosButtonView>();
            this.buttonVideosEnabled = false;

            // The folders are created and added on the dispatcher because the list view models
            // hold them.
            regionsService.CurrentDispatcher.Invoke(() =>
            {
                cameraRollPhotos = new DcmiFolder() { Name = "Camera Roll" };
                photoStreamPhotos = new DcmiFolder() { Name = "Photo Stream" };
                appPhotos = new DcmiFolder() { Name = "App Photos" };
                cameraRollVideos = new DcmiFolder() { Name = "Camera Roll", IsVideosFolder = true };
                photoStreamVideos = new DcmiFolder() { Name = "Photo Stream", IsVideosFolder = true };
                appVideos = new DcmiFolder() { Name = "App Videos", IsVideosFolder = true };
                modelPhotos.Folders.Add(cameraRollPhotos);
                modelPhotos.Folders.Add(photoStreamPhotos);
                modelPhotos.Folders.Add(appPhotos);

                modelVideos.Folders.Add(cameraRollVideos);
                modelVideos.Folders.Add(photoStreamVideos);
                modelVideos.Folders.Add(appVideos);
            });

            // Camera roll starts selected in both lists.
            regionsService.CurrentDispatcher.Invoke(() =>
            {
                modelPhotos.SelectedFolder = cameraRollPhotos;
                modelVideos.SelectedFolder = cameraRollVideos;
            });

            // The current backup goes first without the duplicate check, so its rows are all added
            // and only trashed rows count as recovered.
            this.ProcessDatabaseForDevice(ref device, ref sender, false);

            //IF IS RECOVERY FROM DEVICE WE NEED TO CHECK OLD DATABASES
            if (this.deviceLicenseManagementService.IsRecoveryFromDevice)
            {
                // Older backups are looked for among the child folders of the configured backup
                // directory.
                string backupDirectoryLocation = this.applicationConfigurationLoader.getApplicationConfiguration().BackupDirectory;
                DirectoryInfo backupDirectory = new DirectoryInfo(backupDirectoryLocation);
                if (backupDirectory.Exists)
                {
                    foreach (DirectoryInfo childDirectory in backupDirectory.GetDirectories())
                    {
                        // A folder counts as another backup of this device when its name starts
                        // with the device id and it is not the backup just read.
                        if (childDirectory.Name.StartsWith(device.DeviceId) && !device.BackupLocation.Equals(childDirectory.FullName))
                        {
                            // A failure in one older backup is swallowed so the remaining backups
                            // and the final step still run.
                            try
                            {
                                IDeviceInfo iDevice = new DeviceInfo() { BackupLocation = childDirectory.FullName };
                                // These rows go through the duplicate check, so only assets
                                // missing from the folders so far are added, each marked
                                // recovered.
                                this.ProcessDatabaseForDevice(ref iDevice, ref sender, true);
                            }
                            catch (Exception)
                            { 

                            }
                        }
                    }
                }
            }

            // The final step runs after all databases are read, so the sums and counters are
            // complete.
            regionsService.CurrentDispatcher.Invoke(() =>
            {
                // A list with no items at all gets its button disabled with the no-data state.
                if (modelPhotos.Folders.Sum(f => f.Dcmis.Count()) == 0)
                {
                    this.buttonPhotos.DisableButtonNoData();
                }
                if (modelVideos.Folders.Sum(f => f.Dcmis.Count()) == 0)
                {
                    this.buttonVideos.DisableButtonNoData();
                }

                IPhotosListView photosListView = ServiceLocator.Current.GetInstance<IPhotosListView>();
                IVideosListView videosListView = ServiceLocator.Current.GetInstance<IVideosListView>();

                int displayedPhotosRecoveryCount=0, displayedPhotosRetrivedCount=0;
                int displayedVideosRecoveryCount=0, displayedVideosRetrivedCount=0;

                // In TRIAL mode the displayed counts are capped at 20 retrieved and 1 recovered
                // for each kind, matching LicenseModeValidation. For example, 35 retrieved photos
                // display as 20 of 35.
                if (this.deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.TRIAL))
                {
                    if (this.retrievedPhotos < 20) displayedPhotosRetrivedCount = this.retrievedPhotos;
                    else displayedPhotosRetrivedCount = 20;

                    if (this.recoveredPhotos < 1) displayedPhotosRecoveryCount = this.recoveredPhotos;
                    else displayedPhotosRecoveryCount = 1;

                    if (this.retrievedVideos < 20) displayedVideosRetrivedCount = this.retrievedVideos;
                    else displayedVideosRetrivedCount = 20;

                    if (this.recoveredVideos < 1) displayedVideosRecoveryCount = this.recoveredVideos;
                    else displayedVideosRecoveryCount = 1;

                    photosListView.SetLicenseTextVariables(displayedPhotosRecoveryCount, this.recoveredPhotos, displayedPhotosRetrivedCount, this.retrievedPhotos);
                    videosListView.SetLicenseTextVariables(displayedVideosRecoveryCount, this.recoveredVideos, displayedVideosRetrivedCount, this.retrievedVideos);
                    photosListView.SetLicenseText(false);
                    videosListView.SetLicenseText(false);

                    photosListView.SetVisibilityLicenseText(true);
                    videosListView.SetVisibilityLicenseText(true);
                }
                else if (this.deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.FULL))
                {
                    displayedPhotosRecoveryCount = this.recoveredPhotos;
                    displayedVideosRecoveryCount = this.recoveredVideos;
                    displayedPhotosRetrivedCount = this.retrievedPhotos;
                    displayedVideosRetrivedCount = this.retrievedVideos;

                    photosListView.SetVisibilityLicenseText(false);
                    videosListView.SetVisibilityLicenseText(false);
                }

                // Photos and videos add report rows with order indexes 7 and 8, carrying both the
                // real and the displayed counts.
                IScanReportDialogWindowViewModel scanReportDialogWindowViewModel = ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();
                scanReportDialogWindowViewModel.ReportInfos.Add(new ReportInfo() { OrderIndex=7, ModuleName = "Photos", RetrievedCount = this.retrievedPhotos, DisplayedRetrievedCount = displayedPhotosRetrivedCount, RecoveredCount = this.recoveredPhotos, DisplayedRecoveredCount = displayedPhotosRecoveryCount });
                scanReportDialogWindowViewModel.ReportInfos.Add(new ReportInfo() { OrderIndex=8, ModuleName = "Videos", RetrievedCount = this.retrievedVideos, DisplayedRetrievedCount = displayedVideosRetrivedCount, RecoveredCount = this.recoveredVideos, DisplayedRecoveredCount = displayedVideosRecoveryCount});

            });
        }
        #endregion

        #region public methods from IRecoveryModule

        /// <summary>
        /// The order is returned as text, not as a number.
        /// </summary>
        public string ModuleOrderIndex()
        {
            return "800";
        }

        public RecoveryGroup RecoveryGroup()
        {
            return IPhoneRecovery.Infrastructure.Services.RecoveryGroup.PERSONAL;
        }

        /// <summary>
        /// Clearing the selection before the folder lists keeps the selected folder from pointing
        /// to a folder that has already been removed; RecoverFromIOSBackup adds new folders on the
        /// next scan.
        /// </summary>
        public void ClearViewModel()
        {
            IPhotosListViewModel photosViewModel = ServiceLocator.Current.GetInstance<IPhotosListViewModel>();
            IVideosListViewModel videosViewModel = ServiceLocator.Current.GetInstance<IVideosListViewModel>();
            photosViewModel.SelectedFolder = null;
            videosViewModel.SelectedFolder = null;
            photosViewModel.Folders.Clear();
            videosViewModel.Folders.Clear();
        }

        public void PopulateViewModel(LicenseMode licenceMode)
        {
            
        }

        #endregion

    }

}
