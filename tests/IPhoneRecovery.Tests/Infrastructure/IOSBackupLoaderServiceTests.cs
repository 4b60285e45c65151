/*
 * Builds a minimal iTunes backup folder on disk from XML plists and a hand-written Manifest.mbdb,
 * then loads it through BackupConnectorService backed by IOSBackupLoaderService. The resulting
 * DeviceInfo is checked field by field. When Info.plist is present its values are used; without
 * it, the Manifest.plist Lockdown dictionary names the device. An empty folder loads as null. A
 * Status.plist with a Snapshot subfolder loads as a snapshot backup located in that subfolder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using Microsoft.Practices.Composite.Logging;
using Xunit;

namespace IPhoneRecovery.Tests.Infrastructure
{
    public class IOSBackupLoaderServiceTests : IDisposable
    {
        private readonly DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        /// <summary>
        /// The same instant written as the date in Info.plist and Status.plist.
        /// </summary>
        private static readonly DateTime BackupDate = new DateTime(2016, 5, 4, 14, 20, 0, DateTimeKind.Utc);

        public void Dispose()
        {
            folder.Delete(true);
        }

        /// <summary>
        /// Discards every log message, so loading needs no real logger.
        /// </summary>
        private class NoLogger : ILoggerFacade
        {
            public void Log(string message, Category category, Priority priority) { }
        }

        // The program's join: the backup connector loads the folder and fills a DeviceInfo from it.
        private static DeviceInfo LoadDevice(DirectoryInfo backupFolder)
        {
            // The remaining services are passed as null, so the load path exercised here must run
            // without them.
            var loader = new IOSBackupLoaderService(new NoLogger(), null, null, null);
            var connector = new BackupConnectorService(new NoLogger(), null, null, null, loader, null);
            return (DeviceInfo)connector.DeviceInfoInitializationFromBackup(backupFolder);
        }

        private void WritePlist(string name, string dictBody)
        {
            File.WriteAllText(Path.Combine(folder.FullName, name),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>" + dictBody + "</dict></plist>");
        }

        private void WriteManifest()
        {
            // An unencrypted manifest with one app and a Lockdown dictionary, which is the only
            // device identity when Info.plist is absent.
            WritePlist("Manifest.plist", "<key>IsEncrypted</key><false/>" +
                "<key>Applications</key><dict><key>com.example.app</key><dict><key>CFBundleIdentifier</key><string>com.example.app</string>" +
                "<key>Path</key><string>/var/mobile/Applications/X/Example.app</string></dict></dict>" +
                "<key>Lockdown</key><dict><key>DeviceName</key><string>Ben</string><key>ProductType</key><string>iPhone4,1</string>" +
                "<key>ProductVersion</key><string>8.4</string><key>UniqueDeviceID</key><string>ABCDEF0123</string></dict>");

            var mbdb = new MemoryStream();
            // Six-byte header the mbdb reader checks before the records.
            mbdb.Write(Encoding.ASCII.GetBytes("mbdb\u0005\u0000"));
            // 0x81A4 is a regular file with mode 644 and 0x41ED a directory with mode 755. All
            // three records count toward the manifest total, including the directory.
            Record(mbdb, "AppDomain-com.example.app", "Documents/a.txt", 0x81A4, 5);
            Record(mbdb, "HomeDomain", "Library/SMS/sms.db", 0x81A4, 7);
            Record(mbdb, "HomeDomain", "Library", 0x41ED, 0);
            File.WriteAllBytes(Path.Combine(folder.FullName, "Manifest.mbdb"), mbdb.ToArray());
        }

        /// <summary>
        /// Writes one mbdb record. Each string is a 2-byte big-endian length followed by its UTF-8
        /// bytes, so "HomeDomain" is 00 0A and then ten bytes. Three absent strings are written as
        /// 0xFFFF lengths.
        /// </summary>
        private static void Record(Stream s, string domain, string path, ushort mode, long size)
        {
            Action<byte[]> write = bytes => s.Write(bytes, 0, bytes.Length);
            Action<string> text = t => { var b = Encoding.UTF8.GetBytes(t); write(BigEndian(b.Length, 2)); write(b); };
            text(domain); text(path);
            write(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }); // no link target, data hash, encryption key
            write(BigEndian(mode, 2));
            // Zeroed inode (8 bytes), user and group IDs (4 each) and three 4-byte timestamps.
            write(new byte[8 + 4 + 4 + 12]);
            write(BigEndian(size, 8));
            write(new byte[] { 0, 0 }); // protection class, no properties
        }

        /// <summary>
        /// Fills bytes from the last one backwards, shifting 8 bits each step, so the low byte ends
        /// up last. For example, 0x81A4 in two bytes gives 81 A4, and 5 in eight bytes gives seven
        /// zeros then 05. Higher bytes that do not fit are dropped.
        /// </summary>
        private static byte[] BigEndian(long value, int length)
        {
            var bytes = new byte[length];
            for (int i = length - 1; i >= 0; i--, value >>= 8)
                bytes[i] = (byte)value;
            return bytes;
        }

        [Fact]
        public void UnencryptedBackupLoadsIntoDeviceInfoFromInfoPlist()
        {
            WriteManifest();
            WritePlist("Info.plist", "<key>Device Name</key><string>iPhone5,1</string><key>Product Type</key><string>iPhone5,1</string>" +
                "<key>Product Version</key><string>9.3.2</string><key>Target Identifier</key><string>0123456789abcdef</string>" +
                "<key>Last Backup Date</key><date>2016-05-04T14:20:00Z</date>" +
                // No PhotosFolder* keys: photo sync was never set up.
                "<key>iTunes Files</key><dict><key>iTunesPrefs</key><data>cHJlZnM=</data></dict>");

            var device = LoadDevice(folder);

            Assert.False(device.IsEncrypted);
            Assert.Equal(3, device.IOSBackup.ManifestMbdb.Count);
            Assert.Equal("0123456789abcdef", device.DeviceId);
            // The major version is the first part of "9.3.2".
            Assert.Equal(9, device.IosMajorProductVersion);
            // The model code iPhone5,1 is turned into a readable model name.
            Assert.Equal("iPhone 5", device.DeviceName);
            // The user's own device name is shown as given, not run through the model-code names.
            Assert.Equal("iPhone5,1", device.DisplayName);
            // Shown in local time as "MM-dd-yyyy HH:mm".
            Assert.Equal(BackupDate.ToLocalTime().ToString("MM-dd-yyyy HH:mm", CultureInfo.InvariantCulture), device.BackupCreatedDate);
            Assert.Equal(folder.FullName, device.BackupLocation);
        }

        [Fact]
        public void WithoutInfoPlistTheManifestLockdownNamesTheDevice()
        {
            WriteManifest();

            var device = LoadDevice(folder);

            Assert.Equal("Ben", device.DisplayName);
            // The manifest's UniqueDeviceID is lowercased for the device ID.
            Assert.Equal("abcdef0123", device.DeviceId);
            Assert.Equal("8.4", device.ProductVersion);
        }

        [Fact]
        public void SnapshotBackupKeepsItsStatusDateAndAnEmptyFolderIsNoBackup()
        {
            // An empty folder, before any plist is written, is no backup at all.
            Assert.Null(LoadDevice(folder));

            WritePlist("Status.plist", "<key>Date</key><date>2016-05-04T14:20:00Z</date>");
            var snapshot = folder.CreateSubdirectory("Snapshot");

            var device = LoadDevice(folder);

            Assert.True(device.IOSBackup.IsSnapshot);
            // For a snapshot, the backup location points at the Snapshot subfolder, not the folder
            // that was loaded.
            Assert.Equal(snapshot.FullName, device.BackupLocation);
            // The last backup date comes from Status.plist's Date.
            Assert.Equal(BackupDate, device.IOSBackup.InfoPList.LastBackupDate.ToUniversalTime());
        }
    }
}
