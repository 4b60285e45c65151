/*
 * Writes small XML plists to temporary files and reads them with the plist readers. The tests
 * check that InfoPList and IOSBackup pick up their fields from Info.plist and Manifest.plist
 * dictionaries. Nested dictionaries, arrays, base64 data and dates are covered, along with
 * encryption that is true, false or absent. Each test deletes its file in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Plists;
using System.Text;
using IPhoneRecovery.Models.ITunesBackups;
using Xunit;

namespace IPhoneRecovery.Tests.Models
{
    public class ITunesBackupsTests
    {
        /// <summary>
        /// Wraps the given keys in a plist dictionary and writes them to a uniquely named temporary
        /// file. The caller must delete the file.
        /// </summary>
        private static string WritePlist(string dictBody)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".plist");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>" + dictBody + "</dict></plist>");
            return path;
        }

        /// <summary>
        /// Stores the text as base64 UTF-8 in a data element. The reader must decode it back, as
        /// "Pictures" shows for PhotosFolderName.
        /// </summary>
        private static string Data(string text)
        {
            return "<data>" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) + "</data>";
        }

        [Fact]
        public void InfoPlistIsReadWithItsNestedSettingsAndFiles()
        {
            // Covers a string, a date, an array, a nested settings dictionary, and a files
            // dictionary of data entries plus an empty dictionary.
            var path = WritePlist(
                "<key>Device Name</key><string>Anna's iPhone</string>" +
                "<key>Product Version</key><string>9.3.2</string>" +
                "<key>Last Backup Date</key><date>2016-05-04T10:20:30Z</date>" +
                "<key>Installed Applications</key><array><string>com.a</string><string>com.b</string></array>" +
                "<key>iTunes Settings</key><dict><key>LibraryApplications</key><array><string>x</string></array></dict>" +
                "<key>iTunes Files</key><dict>" +
                "<key>PhotosFolderAlbums</key>" + Data("albums") + "<key>PhotosFolderName</key>" + Data("Pictures") +
                "<key>PhotosFolderPrefs</key>" + Data("prefs") + "<key>iTunesPrefs</key>" + Data("itunes") +
                "<key>ItunesPrefs.plist</key><dict/></dict>");
            try
            {
                var info = new InfoPList();
                info.FromInfoPlistDictionary(new Plist(path));

                Assert.Equal("Anna's iPhone", info.DeviceName);
                Assert.Equal("9.3.2", info.ProductVersion);
                // Compared in UTC so the local time zone does not affect the result.
                Assert.Equal(new DateTime(2016, 5, 4, 10, 20, 30, DateTimeKind.Utc), info.LastBackupDate.ToUniversalTime());
                Assert.Equal(new List<string> { "com.a", "com.b" }, info.InstalledApplications);
                Assert.Single(info.ItunesSettings.LibraryApplications);
                Assert.Equal("Pictures", info.ItunesFilesList.PhotosFolderName);
                // An empty dictionary still yields an object, not null.
                Assert.NotNull(info.ItunesFilesList.ItunesPrefsPlist);
                // Absent keys leave their properties unset.
                Assert.Null(info.SerialNumber);
                Assert.Null(info.SyncSettings);
            }
            finally { File.Delete(path); }
        }

        [Theory]
        [InlineData("<key>IsEncrypted</key><true/>", true)]
        [InlineData("<key>IsEncrypted</key><false/>", false)]
        [InlineData("", false)]
        public void ManifestPlistGivesDeviceFieldsAndEncryption(string encryptedEntry, bool encrypted)
        {
            var path = WritePlist(encryptedEntry +
                "<key>Date</key><date>2015-01-02T03:04:05Z</date>" +
                "<key>Lockdown</key><dict><key>ProductVersion</key><string>8.4</string>" +
                "<key>UniqueDeviceID</key><string>ABCDEF0123</string><key>DeviceName</key><string>Ben</string></dict>");
            try
            {
                // The reader accepts this XML file too, not only binary plists.
                var manifest = new BinaryPlistReader().ReadObject(path);
                var info = new InfoPList();
                // The InfoPList is filled first and then given to the backup together with the raw
                // manifest. InitializeFromManifestPlist then reads the encryption flag from the
                // manifest.
                info.FromManifestPlistDictionary(manifest);
                var backup = new IOSBackup { ManifestPlist = manifest, InfoPList = info };
                backup.InitializeFromManifestPlist();

                Assert.Equal(encrypted, backup.IsEncrypted);
                Assert.Equal("8.4", info.ProductVersion);
                Assert.Equal("Ben", info.DeviceName);
                // TargetIdentifier comes from Lockdown's UniqueDeviceID, lowercased.
                Assert.Equal("abcdef0123", info.TargetIdentifier);
                Assert.Equal(new DateTime(2015, 1, 2, 3, 4, 5, DateTimeKind.Utc), info.LastBackupDate.ToUniversalTime());
            }
            finally { File.Delete(path); }
        }

    }
}
