/*
 * Loads an iTunes-style backup folder into an IOSBackup and then copies or decrypts its files into
 * a working folder. Load reads an optional Info.plist first. It then takes one of two layouts:
 * Manifest.mbdb with Manifest.plist, which supplies the file records, key bag, application list
 * and fallback device info, or Status.plist with a Snapshot folder. ExtractIOSBackupFilesToTempDir
 * relies on the IOSBackup that Load built for the device, reading its ManifestMbdb records,
 * IsEncrypted flag and KeyBag. ParseAll92 groups the regular-file records by domain and hands each
 * group to the application whose key matches, collecting the rest in a catch-all entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IPhoneRecovery.Decryptor;
using IPhoneRecovery.Infrastructure.Utils;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;
using Microsoft.Practices.Composite.Logging;
using ZetaLongPaths;
using IPhoneRecovery.ApplicationSettings.Common;
using System.Runtime.Serialization.Plists;

namespace IPhoneRecovery.Infrastructure.Services
{
    /// <summary>
    /// Reads a backup folder into an IOSBackup and copies or decrypts its files into the
    /// extracted-backup folder.
    /// </summary>
    public class IOSBackupLoaderService : IIOSBackupLoaderService
    {
        #region Private members

        private readonly ILoggerFacade logger;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        private readonly IApplicationSettings applicationSettings;
        /// <summary>
        /// Not readonly; it is given the device info during extraction, after BackupLocation has
        /// been set.
        /// </summary>
        private IRegionsService regionsService;

        #endregion

        #region Construction

        /// <summary>
        /// Stores the injected services without checking them; no work happens until Load or
        /// extraction is called.
        /// </summary>
        public IOSBackupLoaderService(
            ILoggerFacade logger,
            IApplicationConfigurationLoader applicationConfigurationLoader,
            IApplicationSettings applicationSettings,
            IRegionsService regionsService
        )
        {
            this.logger = logger;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.regionsService = regionsService;
        }

        #endregion

        public static readonly string InfoPListName = "Info.plist";
        public static readonly string ManifestMbdbName = "Manifest.mbdb";
        public static readonly string ManifestPListName = "Manifest.plist";
        public static readonly string StatusPListName = "Status.plist";

        #region Implementation of IIOSBackupLoaderService

        /// <summary>
        /// Returns null when neither Manifest.mbdb nor a Status.plist with a Snapshot folder is
        /// present.
        /// </summary>
        public IOSBackup Load(DirectoryInfo directoryInfo, bool customDirectory)
        {
            // Starts empty with PopulatedFromInfoPList false, so the manifest fallback below
            // applies unless Info.plist is read.
            var infoPList = new InfoPList();
            List<mbdbdump.mbdb.MBFileRecord> manifestMbdb = null;
            IDictionary manifestPListDictionary = null;

            // Built before the folder is validated; it is discarded whenever Load returns null.
            var iOSBackup = new IOSBackup() { CustomDirectory = customDirectory, DirectoryInfo = directoryInfo };

            var infoPListFile = new FileInfo(Path.Combine(directoryInfo.FullName, InfoPListName));

            logger.Log("Loading iTunes backups with infoPlist ..." + infoPListFile.FullName, Category.Debug,
                Priority.High);

            if (infoPListFile.Exists)
            {
                logger.Log("Loading iTunes backups with infoPlist (existing)" + infoPListFile.FullName,
                    Category.Debug, Priority.High);

                var infoPListPlist = new Plist(infoPListFile.FullName);
                // An Info.plist in the folder takes priority; the Manifest.plist values are used
                // only when this flag is still false.
                infoPList.FromInfoPlistDictionary((IDictionary)infoPListPlist);
                infoPList.PopulatedFromInfoPList = true;
            }
            else
            {
                logger.Log("File Info.plist does not exist " + infoPListFile.FullName, Category.Debug, Priority.High);
            }

            // The presence of Manifest.mbdb decides the layout: the manifest branch here, or the
            // Status.plist snapshot branch otherwise.
            string manifestMbdbFilePath = Path.Combine(directoryInfo.FullName, "Manifest.mbdb");

            if (File.Exists(manifestMbdbFilePath))
            {
                // The record list is used twice: ParseAll92 groups it into apps now, and
                // extraction later walks it record by record.
                manifestMbdb = mbdbdump.mbdb.ReadMBDB(manifestMbdbFilePath);

                var iphoneManifestPListReader = new BinaryPlistReader();

                string manifestPListFilePath = Path.Combine(directoryInfo.FullName, "Manifest.plist");
                // Without Manifest.plist the mbdb records are still kept, but the backup is
                // returned without a KeyBag, Apps or manifest-derived info.
                if (File.Exists(manifestPListFilePath))
                {
                    manifestPListDictionary = iphoneManifestPListReader.ReadObject(manifestPListFilePath);

                    var keyBag = new KeyBag();
                    // The key bag is initialised from the manifest before the applications are
                    // parsed, so encrypted files can be decrypted later.
                    keyBag.ParseManifestPlistToInitializeKeyBag(manifestPListDictionary);

                    iOSBackup.KeyBag = keyBag;

                    // Apps is null when the manifest has no Applications entry of the expected
                    // dictionary type.
                    iOSBackup.Apps = ParseAll92(manifestPListDictionary as IDictionary, manifestMbdb);

                    // For example, a folder holding both Info.plist and Manifest.plist keeps the
                    // Info.plist values, and the manifest fills in only when Info.plist was
                    // absent.
                    if (infoPList.PopulatedFromInfoPList == false)
                    {
                        infoPList.FromManifestPlistDictionary(manifestPListDictionary);

                    }

                }
                else
                {
                    logger.Log("File Manifest.plist does not exist " + manifestPListFilePath, Category.Debug,
                        Priority.High);
                }
            }
            else
            {
                // A folder without Manifest.mbdb is accepted only as a snapshot backup; every
                // other case ends in a null result.
                logger.Log("File Manifest.mdbd does not exist " + manifestMbdbFilePath, Category.Debug, Priority.High);

                var statusPListFileInfo = new FileInfo(Path.Combine(directoryInfo.FullName, StatusPListName));

                if (statusPListFileInfo.Exists)
                {
                    var statusPListReader = new BinaryPlistReader();

                    var statusPListDictionary = statusPListReader.ReadObject(statusPListFileInfo.FullName);

                    // Only the Date entry of Status.plist is read; it becomes the last backup date
                    // of a snapshot backup.
                    var date = (DateTime)statusPListDictionary["Date"];

                    // Status.plist alone is not enough, and a missing Snapshot subfolder makes
                    // Load return null.
                    var snapshotFileInfo = new DirectoryInfo(Path.Combine(directoryInfo.FullName, "Snapshot"));

                    if (snapshotFileInfo.Exists)
                    {
                        iOSBackup.SnapshotDirectoryInfo = snapshotFileInfo;
                        iOSBackup.IsSnapshot = true;
                        iOSBackup.InfoPList = new InfoPList();
                        infoPList.LastBackupDate = date;
                    }
                    else
                        return null;

                }
                else return null;

            }


            // In the snapshot branch, both assignments leave null here because neither manifest
            // was read.
            iOSBackup.ManifestMbdb = manifestMbdb;
            iOSBackup.ManifestPlist = manifestPListDictionary;


            // Runs only when Manifest.plist was read, after ManifestPlist has been assigned above.
            if (manifestPListDictionary != null)
            {
                iOSBackup.InitializeFromManifestPlist();
            }
            // Replaces the InfoPList set in the snapshot branch; infoPList carries the snapshot's date.
            iOSBackup.InfoPList = infoPList;


            return iOSBackup;
        }

        /// <summary>
        /// The working folder is the extracted-backup folder plus the backup folder's own name. For
        /// example, a backup folder named abc extracts to abc under the configured folder, and
        /// every file lands flat in it under its record key.
        /// </summary>
        public void ExtractIOSBackupFilesToTempDir(IDeviceInfo deviceInfo, bool extractMediaDomain)
        {
            // The configuration is read on each call, so a changed ExtractedBackupFolder takes
            // effect on the next extraction.
            string extractedBackupFolder = applicationConfigurationLoader.getApplicationConfiguration().ExtractedBackupFolder;

            var backupFolderInfo = new DirectoryInfo(deviceInfo.IOSBackup.DirectoryInfo.FullName);
            var tempBackupFolderInfo = new DirectoryInfo(Path.Combine(extractedBackupFolder, backupFolderInfo.Name));

            // An existing working folder is reused, not cleared, which lets the newer-only copy
            // below skip files that are already up to date.
            if (!tempBackupFolderInfo.Exists)
                tempBackupFolderInfo.Create();

            // BackupLocation is set before the device info reaches regionsService, so the regions
            // see the working folder path.
            deviceInfo.BackupLocation = tempBackupFolderInfo.FullName;
            regionsService.DeviceInfo = deviceInfo;
            var manifestPhysicalFile = new FileInfo(Path.Combine(deviceInfo.IOSBackup.DirectoryInfo.FullName, "Manifest.plist"));

            // Copies the manifest with overwrite, so a newer manifest always replaces the one in
            // the working folder.
            if(manifestPhysicalFile.Exists)
                File.Copy(manifestPhysicalFile.FullName, Path.Combine(tempBackupFolderInfo.FullName, "Manifest.plist" ), true);

            // Each record is handled in its own try block, so one failing file is logged and the
            // loop moves on to the rest.
            for (var i = 0; i < deviceInfo.IOSBackup.ManifestMbdb.Count; i++)
            {
                try
                {
                    var fileRecord = deviceInfo.IOSBackup.ManifestMbdb.ElementAt(i);
                    // Records whose Path begins with Media are left out unless the caller asks for
                    // the media domain.
                    if (fileRecord.Path.StartsWith("Media") && !extractMediaDomain)
                        continue;

                    // The output name is the record key, the same name the file has inside the
                    // backup folder.
                    var tempFilesInfo = new ZlpFileInfo(Path.Combine(tempBackupFolderInfo.FullName, fileRecord.key));

                    // Zero-length records create no output file.
                    if (fileRecord.FileLength != 0)
                    {
                        var backupFile = new ZlpFileInfo(Path.Combine(backupFolderInfo.FullName, fileRecord.key));

                        // Encrypted files are decrypted on every run, with no timestamp comparison
                        // against an existing working copy.
                        if (deviceInfo.IOSBackup.IsEncrypted)
                        {
                            // The key bag derives the per-file key from the record's protection
                            // class, cast to int, and its stored encryption key.
                            var key = deviceInfo.IOSBackup.KeyBag.FileDecriptionKey((int)fileRecord.Protectionclass, fileRecord.EncryptionKey);
                            // Files for which the key bag yields no key are skipped without
                            // logging.
                            if (key != null)
                                AesEncryption.DecryptFile(
                                    backupFile.FullName,
                                    tempFilesInfo.FullName,
                                    key);
                        }
                        else
                        {
                            // When the file is not encrypted, an existing working copy is replaced
                            // only when the backup file is newer.
                            if (tempFilesInfo.Exists)
                            {
                                // Copies only when the backup file was written later than the
                                // working copy; equal or older timestamps leave the copy as it is.
                                if (backupFile.LastWriteTime > tempFilesInfo.LastWriteTime)
                                    backupFile.CopyTo(tempFilesInfo.FullName, true);
                            }
                            else
                                backupFile.CopyTo(tempFilesInfo.FullName, true);



                        }
                    }

                }
                catch (Exception ex)
                {
                    // Logs the full exception text at medium priority and continues with the next
                    // record.
                    logger.Log(ex.ToString(), Category.Exception, Priority.Medium);
                }
            }
        }


        /// <summary>
        /// Files are stored as the string form of record indexes into manifest_mbdb, not as paths.
        /// For example, regular files at indexes 3 and 7 in domain AppDomain-x end up as Files
        /// ["3","7"] on the application whose key is x.
        /// </summary>
        private List<IOSBackup.iPhoneApp> ParseAll92(IDictionary mbdb, List<mbdbdump.mbdb.MBFileRecord> manifest_mbdb)
        {
            // The as cast gives null when Applications is missing or has another type, and the
            // method then returns null instead of a list.
            var apps = mbdb["Applications"] as Dictionary<object, object>;
            if (apps == null)
                return null;
            var result = new List<IOSBackup.iPhoneApp>();

            // Maps each domain to the indexes and lengths of its regular files.
            var map = new Dictionary<string, IOSBackup.appFiles>();

            for (int i = 0; i < manifest_mbdb.Count; i++)
            {
                // Mode bits 0xF000 equal to 0x8000 select regular files, leaving out folders and
                // links.
                if ((manifest_mbdb[i].Mode & 0xF000) == 0x8000)
                {
                    string domain = manifest_mbdb[i].Domain;
                    if (!map.ContainsKey(domain))
                    {
                        map.Add(domain, new IOSBackup.appFiles());
                    }
                    // The index i is recorded, so later entries still point into the same record
                    // list.
                    map[domain].add(i, manifest_mbdb[i].FileLength);
                }
            }

            // Applications are listed in the enumeration order of the manifest's Applications
            // dictionary.
            foreach (var kv in apps)
            {
                var app = new IOSBackup.iPhoneApp();
                app.Key = kv.Key as string;
                var iphoneApp = kv.Value as IDictionary;
                // Both values come from the application's own dictionary; the as casts give null
                // for entries that are not strings.
                app.Identifier = iphoneApp["CFBundleIdentifier"] as string;
                app.Container = iphoneApp["Path"] as string;

                // Files in domain "AppDomain-" plus the app key belong to that app; the domain is
                // removed so that only the remaining domains fall through to the catch-all entry
                // below.
                if (map.ContainsKey("AppDomain-" + app.Key))
                {
                    app.Files = new List<string>();
                    foreach (var index in map["AppDomain-" + app.Key].indexes)
                    {
                        app.Files.Add(index.ToString());
                    }
                    app.FilesLength = map["AppDomain-" + app.Key].FilesLength;
                    map.Remove("AppDomain-" + app.Key);
                }
                // An application with no matching domain is still added, and its Files is not
                // assigned here.
                result.Add(app);
            }

            // The catch-all entry collects every domain that no application claimed.
            var iOSApp = new IOSBackup.iPhoneApp();
            iOSApp.Key = "---";
            iOSApp.Identifier = "---";
            iOSApp.Container = "---";
            iOSApp.Files = new List<string>();

            foreach (var files in map.Values)
            {
                foreach (var index in files.indexes)
                {
                    iOSApp.Files.Add(index.ToString());
                }
                // Adds each remaining domain's total, so the entry's FilesLength covers all
                // unclaimed domains.
                iOSApp.FilesLength += files.FilesLength;
            }
            // Always appended last, even when no unclaimed files remain and its Files list is
            // empty.
            result.Add(iOSApp);
            return result;
        }

        #endregion
    }
}
