/*
 * Builds a minimal encrypted iTunes backup folder by hand and checks that
 * IOSBackupLoaderService.Load sees it as encrypted. It also checks that the key bag accepts only
 * the right password and that the record's wrapped key then decrypts the stored file. Info.plist
 * and Manifest.plist are written as XML plists, Manifest.mbdb in its binary form, and the one data
 * file under its hashed name. The key bag, the file-key wrapping and the encryption all come from
 * KeyBagTests, so every file shares one password, class key and protection class.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IPhoneRecovery.Decryptor;
using IPhoneRecovery.Infrastructure.Services;
using Microsoft.Practices.Composite.Logging;
using Xunit;

namespace IPhoneRecovery.Tests.Decrypt
{
    public class EncryptedBackupLoaderTests
    {
        /// <summary>
        /// Discards every message.
        /// </summary>
        private class NoLogger : ILoggerFacade
        {
            public void Log(string message, Category category, Priority priority) { }
        }

        [Fact]
        public void LoaderMarksEncryptedBackupAndItsFilesDecryptWithThePassword()
        {
            var classKey = RandomNumberGenerator.GetBytes(32);
            var fileKey = RandomNumberGenerator.GetBytes(32);
            var original = Encoding.UTF8.GetBytes("SQLite format 3 ... sms.db");
            var dir = Directory.CreateTempSubdirectory();
            File.WriteAllText(Path.Combine(dir.FullName, "Info.plist"), Plist("<key>Device Name</key><string>iPhone</string>"));
            // The key bag is placed inside a data element, which is plist's base64 form of raw
            // bytes.
            File.WriteAllText(Path.Combine(dir.FullName, "Manifest.plist"), Plist("<key>IsEncrypted</key><true/><key>BackupKeyBag</key><data>"
                + Convert.ToBase64String(KeyBagTests.BuildKeyBag(KeyBagTests.Password, classKey, false)) + "</data>"));
            File.WriteAllBytes(Path.Combine(dir.FullName, "Manifest.mbdb"), Mbdb("HomeDomain", "Library/SMS/sms.db",
                KeyBagTests.FileRecordKey(classKey, fileKey), original.Length));
            // The stored file must have this name: the lower-case hex SHA-1 of domain, a hyphen
            // and path. This is the same rule the mbdb reader uses for a record's key.
            var fileName = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes("HomeDomain-Library/SMS/sms.db"))).ToLowerInvariant();
            File.WriteAllBytes(Path.Combine(dir.FullName, fileName), KeyBagTests.Encrypt(original, fileKey));

            var iOSBackup = new IOSBackupLoaderService(new NoLogger(), null, null, null).Load(dir, false);

            Assert.True(iOSBackup.IsEncrypted);
            // The wrong attempt comes first, showing that a failed unlock does not spoil the later
            // right one.
            Assert.False(iOSBackup.KeyBag.Unlock("wrong"));
            Assert.True(iOSBackup.KeyBag.Unlock(KeyBagTests.Password));
            // As the loader's extraction does for each record of an encrypted backup.
            var record = iOSBackup.ManifestMbdb.Single();
            // Protectionclass is a byte in the record. EncryptionKey still carries its 4-byte
            // class prefix ahead of the wrapped key.
            var key = iOSBackup.KeyBag.FileDecriptionKey((int)record.Protectionclass, record.EncryptionKey);
            AesEncryption.DecryptFile(Path.Combine(dir.FullName, record.key), Path.Combine(dir.FullName, "out"), key);
            Assert.Equal(original, File.ReadAllBytes(Path.Combine(dir.FullName, "out")));
            dir.Delete(true);
        }

        private static string Plist(string entries)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" + entries + "</dict></plist>";
        }

        // Manifest.mbdb with one regular file: big-endian fields, strings with a u16 length.
        private static byte[] Mbdb(string domain, string path, byte[] encryptionKey, long size)
        {
            var s = new MemoryStream();
            // This is the header the mbdb reader checks: the four letters, then the bytes 5 and 0.
            s.Write(Encoding.ASCII.GetBytes("mbdb\u0005\u0000"));
            // The fields are domain, path, link target, data hash and encryption key, in the
            // reader's order. Each null is written as length 0xFFFF with no bytes, which reads
            // back as no value.
            foreach (var field in new[] { Encoding.UTF8.GetBytes(domain), Encoding.UTF8.GetBytes(path), null, null, encryptionKey })
            {
                s.Write(BigEndian(field == null ? 0xFFFF : field.Length, 2));
                if (field != null)
                    s.Write(field);
            }
            // 0x81A4 is octal 100644: a regular file with rw-r--r-- permissions.
            s.Write(BigEndian(0x81A4, 2));     // mode: regular file
            // These are 28 zero bytes, the width the reader skips: 8 + 4 + 4 + 3 × 4.
            s.Write(new byte[8 + 4 + 4 + 12]); // inode, uid, gid, times
            s.Write(BigEndian(size, 8));
            // The protection class comes first, then a property count of 0, so no name/value
            // fields follow and the record ends here.
            s.Write(new byte[] { (byte)KeyBagTests.ProtectionClass, 0 });
            return s.ToArray();
        }

        /// <summary>
        /// Writes the value as 8 big-endian bytes and keeps the last length of them. Higher bytes
        /// are dropped, so the value must fit. For 0x81A4 with length 2, the eight bytes are 00 00
        /// 00 00 00 00 81 A4, and 81 A4 is returned.
        /// </summary>
        private static byte[] BigEndian(long value, int length)
        {
            var bytes = new byte[8];
            BinaryPrimitives.WriteInt64BigEndian(bytes, value);
            return bytes.Skip(8 - length).ToArray();
        }
    }
}
