/*
 * Builds SQLite databases and plain files in the per-test backup folder under SHA-1 names, then
 * drives the notes, photo/video and Safari services against them. The notes carvers are checked to
 * return deleted rows that SQLite left in the file. The photo service is checked for choosing its
 * database layout, falling back to an older database, picking thumbnails, matching photos across
 * backups and naming duplicate exports. The Safari service is checked for the files it reads per
 * iOS version. Private members are reached by reflection, and the backup folder and worker come
 * from the base class.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using IPhoneRecovery.DcmiModule.Models;
using IPhoneRecovery.DcmiModule.Services;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.InternetHistoryModule.Services;
using IPhoneRecovery.Models;
using IPhoneRecovery.NotesModule.Services;
using IPhoneRecovery.Util;
using Xunit;

namespace IPhoneRecovery.Tests.Modules.NotesDcmiSafari
{
    /// <summary>
    /// Notes, photos/videos and Safari on a backup folder each test builds (files named by the
    /// SHA-1 of domain-path). The services are reached without their constructors, which build
    /// images; their scans hand every row to the UI dispatcher and are read through instead.
    /// </summary>
    public class NotesDcmiSafariTests : BackupFolderTests
    {
        /// <summary>
        /// Hashes with the application's SHA1Util, so asserting against this path also checks that
        /// the services name files the same way; no file is created.
        /// </summary>
        private string BackupFile(string domainPath)
        {
            return Path.Combine(backup, SHA1Util.SHA1HashStringForUTF8String(domainPath));
        }

        private static void Run(string path, params object[] statements)
        {
            using (var connection = new SQLiteConnection("data source=" + path))
            {
                connection.Open();
                foreach (object statement in new object[] { "PRAGMA secure_delete=OFF" }.Concat(statements))
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        object[] sql = statement as object[] ?? new[] { statement };
                        command.CommandText = (string)sql[0];
                        // For example, { "INSERT ... @p1", bytes } binds the bytes to @p1.
                        for (int i = 1; i < sql.Length; i++)
                            command.Parameters.AddWithValue("@p" + i, sql[i]);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        [Fact]
        public void NotesCarverKeepsTheDeletedNoteOfNotesSqliteAndNotTheLiveOne()
        {
            IDeviceInfo device = Device();
            // The service computes where notes.sqlite lies in the backup; comparing it with
            // BackupFile ties the service's hashing to SHA1Util's.
            string path = Service<NotesService>().ConnectionFileFullPath(ref device);
            Assert.Equal(BackupFile("HomeDomain-Library/Notes/notes.sqlite"), path);
            // Two notes are inserted and the one titled Secret is deleted, so only its row lingers
            // as freed data.
            Run(path,
                "CREATE TABLE ZNOTE (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZCONTAINSCJK INTEGER, ZCONTENTTYPE INTEGER, ZDELETEDFLAG INTEGER, ZEXTERNALFLAGS INTEGER, " +
                "ZEXTERNALSERVERINTID INTEGER, ZINTEGERID INTEGER, ZISBOOKKEEPINGENTRY INTEGER, ZBODY INTEGER, ZSTORE INTEGER, ZCREATIONDATE TIMESTAMP, ZMODIFICATIONDATE TIMESTAMP, " +
                "ZAUTHOR VARCHAR, ZGUID VARCHAR, ZEXTERNALCONTENTREF BLOB, ZEXTERNALREPRESENTATION VARCHAR, ZSERVERID VARCHAR, ZSUMMARY VARCHAR, ZTITLE VARCHAR)",
                "CREATE TABLE ZNOTEBODY (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZOWNER INTEGER, ZCONTENT VARCHAR)",
                "INSERT INTO ZNOTE (Z_ENT, Z_OPT, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZGUID, ZSUMMARY, ZTITLE) VALUES (9, 2, 1, 1, 400000000.5, 400000100.5, 'G-1', 'milk', 'Shopping')",
                "INSERT INTO ZNOTE (Z_ENT, Z_OPT, ZBODY, ZSTORE, ZCREATIONDATE, ZMODIFICATIONDATE, ZGUID, ZSUMMARY, ZTITLE) VALUES (9, 2, 2, 1, 410000000, 410000100, 'G-2', 'door code', 'Secret')",
                "DELETE FROM ZNOTE WHERE ZTITLE = 'Secret'");

            var notes = new NotesSQLiteRecovery();
            notes.DoRecovery(path, ref worker);

            // RecoveredFiltered must hold only the deleted note, not the live Shopping one; its
            // NoteBodyId 2 comes from ZBODY.
            var note = Assert.Single(notes.RecoveredFiltered);
            Assert.Equal(("Secret", "door code", 2L, true), (note.Title, note.Summary, note.NoteBodyId, note.Recovered));
            // Whole seconds are stored as 32-bit integers.
            Assert.Equal((DateUtils.DoubleToIOSDateTime(410000000).Value.DateTimeToString(), DateUtils.DoubleToIOSDateTime(410000100).Value.DateTimeToString()),
                (note.CreationDate, note.ModificationDate));
        }

        /// <summary>The ZDATA of a NoteStore body: gzip of the protobuf Note { noteId, noteData { noteContent { noteTitle } } }.</summary>
        private static byte[] NoteData(string text)
        {
            // A length-delimited protobuf field: the tag byte is number << 3 | 2, then a single
            // length byte, so each value must stay under 128 bytes. Field(2, "hi") gives 0x12, 2,
            // 'h', 'i'.
            static byte[] Field(int number, byte[] value) => new byte[] { (byte)(number << 3 | 2), (byte)value.Length }.Concat(value).ToArray();
            // The leading bytes 1 << 3, 7 are field 1 as a varint with value 7, then the three
            // nested fields wrap the text.
            byte[] note = new byte[] { 1 << 3, 7 }.Concat(Field(2, Field(3, Field(2, Encoding.UTF8.GetBytes(text))))).ToArray();
            using (var output = new MemoryStream())
            {
                // The GZipStream is disposed before ToArray, so the gzip trailer is flushed;
                // reading output earlier would give a cut-off stream.
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                    gzip.Write(note, 0, note.Length);
                return output.ToArray();
            }
        }

        [Fact]
        public void NoteBodiesCarverReadsTheProtobufTextOfADeletedNoteStoreBody()
        {
            string path = BackupFile("AppDomainGroup-group.com.apple.notes-NoteStore.sqlite");
            // The bodies of notes 4 and 5 are inserted, and only note 5's is deleted.
            Run(path,
                "CREATE TABLE ZICNOTEDATA (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZNOTE INTEGER, ZDATA BLOB)",
                new object[] { "INSERT INTO ZICNOTEDATA (Z_ENT, Z_OPT, ZNOTE, ZDATA) VALUES (9, 2, 4, @p1)", NoteData("Groceries\nmilk, eggs") },
                new object[] { "INSERT INTO ZICNOTEDATA (Z_ENT, Z_OPT, ZNOTE, ZDATA) VALUES (9, 2, 5, @p1)", NoteData("Alarm code\n4711 then <b>enter</b>") },
                "DELETE FROM ZICNOTEDATA WHERE ZNOTE = 5");

            var bodies = new NoteBodiesIOS9SQLiteRecovery();
            bodies.DoRecovery(path, ref worker);

            // Recovered holds the live body of note 4 as well, so only RecoveredFiltered narrows
            // the result to the deleted body.
            Assert.Contains(bodies.Recovered, b => b.Owner == 4);
            var body = Assert.Single(bodies.RecoveredFiltered);
            Assert.Equal((5L, "Alarm code\n4711 then <b>enter</b>"), (body.Owner, body.Content));
            // The content splits at its first newline: "Alarm code" becomes the title, and the
            // rest becomes the summary, with its markup kept.
            Assert.Equal(("Alarm code", "4711 then <b>enter</b>"), (body.ParseContentToGetNote().Title, body.ParseContentToGetNote().Summary));
        }

        [Theory]
        [InlineData("Z_8ASSETS", PhotoDbFileType.IOS7_V1)]
        [InlineData("Z_11ASSETS", PhotoDbFileType.IOS7_V2)]
        [InlineData("Z_6ASSETS", PhotoDbFileType.IOS7_V3)]
        [InlineData("Z_16ASSETS", PhotoDbFileType.IOS8)]
        [InlineData("Z_17ASSETS", PhotoDbFileType.IOS83)]
        [InlineData("Photo", PhotoDbFileType.IOS456)]
        [InlineData("ZALBUM", PhotoDbFileType.UNKNOWN)]
        public void PhotosDatabaseLayoutIsToldByItsTables(string table, PhotoDbFileType expected)
        {
            IDeviceInfo device = Device();
            // The database holds one table, and its name alone must decide the layout; a file with
            // only ZALBUM is UNKNOWN.
            Run(BackupFile("CameraRollDomain-Media/PhotoData/Photos.sqlite"), "CREATE TABLE " + table + " (Z_PK INTEGER)");
            var service = Service<DcmiService>();

            using (var connection = new SQLiteConnection(service.ConnectionString(ref device)))
            {
                connection.Open();
                Assert.Equal(expected, service.GetPhotoDBFileType(connection));
            }
        }

        [Fact]
        public void PhotosDatabaseFallsBackToTheMediaDomainFileWhenTheCameraRollOneIsEmpty()
        {
            IDeviceInfo device = Device();
            // A zero-byte Camera Roll file gives null while no Media domain file exists.
            File.WriteAllBytes(BackupFile("CameraRollDomain-Media/PhotoData/Photos.sqlite"), new byte[0]);
            Assert.Null(Service<DcmiService>().ConnectionString(ref device));

            string old = BackupFile("MediaDomain-Media/PhotoData/Photos.sqlite");
            Run(old, "CREATE TABLE Photo (primaryKey INTEGER)");
            // Once the Media domain database exists, its path is used as "data source=" plus the
            // path.
            Assert.Equal("data source=" + old, Service<DcmiService>().ConnectionString(ref device));
        }

        [Fact]
        public void ThumbnailIsTheFirstBackupThumbnailFoundElseThePhotoItselfOrTheVideoPlaceholder()
        {
            var service = Service<DcmiService>();
            string photo = BackupFile("CameraRollDomain-Media/DCIM/100APPLE/IMG_0001.JPG");
            // With no thumbnail files present, a photo resolves to the photo path passed last, and
            // a video (isVideo true) resolves to the packed resource image.
            Assert.Equal(photo, service.ResolveThumbnailPath(PhotoDbFileType.IOS8, "IMG_0001.JPG", "DCIM/100APPLE", backup, false, photo));
            Assert.Equal("/IPhoneRecovery.DcmiModule;component/Resources/video-thumbnail.png",
                service.ResolveThumbnailPath(PhotoDbFileType.IOS8, "IMG_0002.MOV", "DCIM/100APPLE", backup, true, photo));

            string thumb5002 = BackupFile("CameraRollDomain-Media/PhotoData/100APPLE/DCIM/100APPLE/IMG_0001.JPG/5002.JPG");
            string thumb5004 = BackupFile("CameraRollDomain-Media/PhotoData/100APPLE/DCIM/100APPLE/IMG_0001.JPG/5004.JPG");
            File.WriteAllText(thumb5002, "jpg");
            // With only 5002.JPG present it is chosen; once 5004.JPG also exists it wins, so 5004
            // is tried before 5002.
            Assert.Equal(thumb5002, service.ResolveThumbnailPath(PhotoDbFileType.IOS8, "IMG_0001.JPG", "DCIM/100APPLE", backup, false, photo));
            File.WriteAllText(thumb5004, "jpg");
            Assert.Equal(thumb5004, service.ResolveThumbnailPath(PhotoDbFileType.IOS8, "IMG_0001.JPG", "DCIM/100APPLE", backup, false, photo));

            string thm = BackupFile("MediaDomain-Media/PhotoData/Thumbnails/V2/DCIM/100APPLE/IMG_0003.THM");
            File.WriteAllText(thm, "jpg");
            // For the IOS456 layout, a video looks in the Media domain's Thumbnails/V2 folder,
            // with .THM in place of the extension: IMG_0003.MOV gives IMG_0003.THM.
            Assert.Equal(thm, service.ResolveThumbnailPath(PhotoDbFileType.IOS456, "IMG_0003.MOV", "DCIM/100APPLE", backup, true, photo));
        }

        [Fact]
        public void PhotoOfAnOlderBackupMatchesByNameAndSizeAndAMissingFileOnlyAnotherMissingOne()
        {
            string current = Path.Combine(backup, "current"), older = Path.Combine(backup, "older");
            File.WriteAllText(current, "12345");
            var dcmi = new Dcmi { ZFilename = "IMG_0001.JPG", DcmiPath = current };

            // The names must match. When both files exist their sizes must match; one existing
            // file never matches a missing one, in either order, and two missing files match even
            // though their paths differ.
            Assert.True(dcmi.IsEquals(new Dcmi { ZFilename = "IMG_0001.JPG", DcmiPath = current }));
            Assert.False(dcmi.IsEquals(new Dcmi { ZFilename = "IMG_0002.JPG", DcmiPath = current }));
            Assert.False(dcmi.IsEquals(new Dcmi { ZFilename = "IMG_0001.JPG", DcmiPath = older }));
            Assert.False(new Dcmi { ZFilename = "IMG_0001.JPG", DcmiPath = older }.IsEquals(dcmi));
            Assert.True(new Dcmi { ZFilename = "IMG_0001.JPG", DcmiPath = older }.IsEquals(new Dcmi { ZFilename = "IMG_0001.JPG", DcmiPath = older + "2" }));
            File.WriteAllText(older, "1234");
            // Both files exist now, but "12345" is 5 bytes and "1234" is 4, so they no longer
            // match.
            Assert.False(dcmi.IsEquals(new Dcmi { ZFilename = "IMG_0001.JPG", DcmiPath = older }));
        }

        [Fact]
        public void PhotosOfOneNameFromThreeFoldersAreAllExported()
        {
            var service = Service<DcmiService>();
            // The folders' views are WPF ones, so each folder gets only its list.
            foreach (var field in typeof(DcmiService).GetFields().Where(f => f.FieldType == typeof(DcmiFolder)))
            {
                // The folder is built without its constructor, and its private dcmis field gets an
                // empty collection.
                var folder = (DcmiFolder)RuntimeHelpers.GetUninitializedObject(typeof(DcmiFolder));
                typeof(DcmiFolder).GetField("dcmis", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(folder, new ObservableCollection<Dcmi>());
                field.SetValue(service, folder);
            }
            for (int i = 0; i < 3; i++)
            {
                string source = Path.Combine(backup, "source" + i);
                File.WriteAllText(source, "photo " + i);
                // Three different source files share the name IMG_0001.JPG and differ only in
                // content.
                service.cameraRollPhotos.Dcmis.Add(new Dcmi { DcmiName = "IMG_0001.JPG", DcmiPath = source });
            }
            string export = Directory.CreateTempSubdirectory("export").FullName;
            // ExportPhotoVideos is non-public, so it is invoked through reflection with a
            // photos-only export event.
            typeof(DcmiService).GetMethod("ExportPhotoVideos", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(service, new object[] { new ExportPhotosVideosEvent { ExportDirectoryFullname = export, IsPhotosExport = true } });

            string root = Path.Combine(export, "Camera Roll Photos", "IMG_0001.JPG");
            // The first copy keeps the name, and later ones get (1) and (2) after the extension,
            // in list order.
            Assert.Equal(new[] { "photo 0", "photo 1", "photo 2" }, new[] { root, root + "(1)", root + "(2)" }.Select(File.ReadAllText));
            // The export folder lies outside backup, which is the only folder Dispose removes.
            Directory.Delete(export, true);
        }

        [Theory]
        [InlineData("", new[] { "AppDomain-com.apple.mobilesafari-Library/Safari/History.plist" })]
        [InlineData("6.1.3", new[] { "HomeDomain-Library/Safari/History.plist" })]
        [InlineData("8.2", new[] { "AppDomain-com.apple.mobilesafari-Library/Safari/History.plist", "AppDomain-com.apple.mobilesafari-Library/Safari/History.db" })]
        public void SafariReadsTheHistoryFilesOfTheDevicesIosVersion(string productVersion, string[] domainPaths)
        {
            IDeviceInfo device = new DeviceInfo { BackupLocation = backup, ProductVersion = productVersion };
            // SourceFilesName returns bare hashed names, not paths. An empty version gives the
            // app-domain History.plist, 6.1.3 gives the HomeDomain one, and 8.2 gives
            // History.plist and then History.db.
            Assert.Equal(domainPaths.Select(SHA1Util.SHA1HashStringForUTF8String), Service<InternetHistoryService>().SourceFilesName(ref device));
        }
    }
}
