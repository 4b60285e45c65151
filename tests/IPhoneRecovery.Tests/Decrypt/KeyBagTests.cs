/*
 * Tests KeyBag against key bags built here in memory. Each bag is a list of tagged fields with
 * big-endian lengths, and its class keys are wrapped with RFC 3394 under a key that PBKDF2 derives
 * from the password, optionally after an extra SHA-256 stage in the iOS 10.2 form. The internal
 * helpers also build key bags, mbdb file keys and encrypted files for the other Decrypt tests, so
 * those tests depend on Password and ProtectionClass. Each round trip unlocks the bag, unwraps a
 * file key, decrypts with AesEncryption and compares the result with the plain bytes.
 */
using System;
using System.Buffers.Binary;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IPhoneRecovery.Decryptor;
using Xunit;

namespace IPhoneRecovery.Tests.Decrypt
{
    public class KeyBagTests
    {
        internal const string Password = "secret";
        /// <summary>
        /// This is the class whose wrapped key is the real class key. Class 1 in the bag carries a
        /// wrapped zero-filled key instead.
        /// </summary>
        internal const int ProtectionClass = 3;

        // A backup key bag as iTunes writes it, its class key wrapped with the password's key.
        internal static byte[] BuildKeyBag(string password, byte[] classKey, bool iOS102)
        {
            var salt = RandomNumberGenerator.GetBytes(20);
            var dpsl = RandomNumberGenerator.GetBytes(20);
            var passwordBytes = Encoding.UTF8.GetBytes(password);
            // In the iOS 10.2 form, the password is first stretched with PBKDF2-SHA256 over DPSL
            // for 7 rounds. That 32-byte result then replaces the password in the step below.
            if (iOS102)
                passwordBytes = Rfc2898DeriveBytes.Pbkdf2(passwordBytes, dpsl, 7, HashAlgorithmName.SHA256, 32);
            // The round count here must equal the ITER value written below (10), and the 7 above
            // must equal DPIC. Otherwise a reader deriving the key from the bag's own fields gets
            // a different key.
            var passcodeKey = Rfc2898DeriveBytes.Pbkdf2(passwordBytes, salt, 10, HashAlgorithmName.SHA1, 32);
            var bag = new MemoryStream();
            // Header fields: integers are written as 4 big-endian bytes, and UUID and HMCK are
            // zero-filled.
            Tlv(bag, "VERS", Int(3)); Tlv(bag, "TYPE", Int(1)); Tlv(bag, "UUID", new byte[16]);
            Tlv(bag, "HMCK", new byte[40]); Tlv(bag, "WRAP", Int(0)); Tlv(bag, "SALT", salt); Tlv(bag, "ITER", Int(10));
            if (iOS102) { Tlv(bag, "DPWT", Int(1)); Tlv(bag, "DPIC", Int(7)); Tlv(bag, "DPSL", dpsl); }
            // There is one class section per protection class, and each is opened by its own UUID
            // tag.
            foreach (var clas in new[] { 1, ProtectionClass })
            {
                Tlv(bag, "UUID", RandomNumberGenerator.GetBytes(16)); Tlv(bag, "CLAS", Int(clas)); Tlv(bag, "WRAP", Int(2));
                // A 32-byte key wraps to 40 bytes.
                Tlv(bag, "KTYP", Int(0)); Tlv(bag, "WPKY", Wrap(passcodeKey, clas == ProtectionClass ? classKey : new byte[32]));
            }
            return bag.ToArray();
        }

        // The mbdb EncryptionKey field: protection class (little endian) and the wrapped file key.
        internal static byte[] FileRecordKey(byte[] classKey, byte[] fileKey)
        {
            // BitConverter uses the machine's byte order, which is little-endian on the usual
            // platforms, so class 3 gives 03 00 00 00. With the 40-byte wrapped key, the whole
            // field is 44 bytes.
            return BitConverter.GetBytes(ProtectionClass).Concat(Wrap(classKey, fileKey)).ToArray();
        }

        internal static byte[] Encrypt(byte[] data, byte[] fileKey)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = fileKey;
                // AES-CBC with PKCS7 padding: the 1000 random bytes of the round-trip test become
                // 1008, because padding adds 1 to 16 bytes to reach a multiple of 16.
                return aes.EncryptCbc(data, new byte[16], PaddingMode.PKCS7);
            }
        }

        /// <summary>
        /// Only the iOS 10.2 form runs in this theory. The plain form is built by the other tests
        /// here and in the sibling files.
        /// </summary>
        [Theory]
        [InlineData(true)]
        public void RightPasswordUnlocksAndFileDecryptsToOriginal(bool iOS102)
        {
            var classKey = RandomNumberGenerator.GetBytes(32);
            var fileKey = RandomNumberGenerator.GetBytes(32);
            var original = RandomNumberGenerator.GetBytes(1000);
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(dir, "enc"), Encrypt(original, fileKey));

            var keyBag = new KeyBag();
            keyBag.ParseManifestPlistToInitializeKeyBag(new Hashtable { { "BackupKeyBag", BuildKeyBag(Password, classKey, iOS102) } });

            Assert.True(keyBag.Unlock(Password));
            var key = keyBag.FileDecriptionKey(ProtectionClass, FileRecordKey(classKey, fileKey));
            AesEncryption.DecryptFile(Path.Combine(dir, "enc"), Path.Combine(dir, "dec"), key);
            Assert.Equal(original, File.ReadAllBytes(Path.Combine(dir, "dec")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WrongPasswordIsRefusedAndGivesNoFileKey()
        {
            var classKey = RandomNumberGenerator.GetBytes(32);
            var keyBag = new KeyBag();
            keyBag.ParseManifestPlistToInitializeKeyBag(new Hashtable { { "BackupKeyBag", BuildKeyBag(Password, classKey, false) } });

            Assert.False(keyBag.Unlock("wrong"));
            Assert.False(keyBag.Unlock(""));
            // After failed unlocks no class key is held, so asking for a file key gives null
            // rather than throwing.
            Assert.Null(keyBag.FileDecriptionKey(ProtectionClass, FileRecordKey(classKey, new byte[32])));
        }

        [Fact]
        public void ManifestWithoutKeyBagLoadsButCannotUnlock()
        {
            var keyBag = new KeyBag();
            // A manifest with no BackupKeyBag entry: parsing must not throw, and Unlock then
            // reports false.
            keyBag.ParseManifestPlistToInitializeKeyBag(new Hashtable { { "IsEncrypted", false } });
            Assert.False(keyBag.Unlock(Password));
        }

        /// <summary>
        /// Writes the tag, then a 4-byte big-endian length, then the value. VERS with Int(3)
        /// becomes "VERS" 00 00 00 04 00 00 00 03, which is 12 bytes.
        /// </summary>
        private static void Tlv(Stream s, string tag, byte[] value)
        {
            s.Write(Encoding.ASCII.GetBytes(tag));
            var length = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(length, value.Length);
            s.Write(length);
            s.Write(value);
        }

        private static byte[] Int(int value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            return bytes;
        }

        // RFC 3394 key wrap.
        private static byte[] Wrap(byte[] kek, byte[] key)
        {
            // The number of 64-bit blocks: 4 for a 32-byte key. The key length is taken as a
            // multiple of 8.
            int n = key.Length / 8;
            // This is the RFC 3394 default initial value; unwrapping ends with this value when the
            // key-encryption key is right.
            ulong a = 0xA6A6A6A6A6A6A6A6;
            var r = (byte[])key.Clone();
            var block = new byte[16];
            using (var aes = Aes.Create())
            {
                // Must be a valid AES key size; every caller here passes 32 bytes.
                aes.Key = kek;
                // Six passes over the n blocks, so a 32-byte key takes 24 AES operations.
                for (int j = 0; j < 6; j++)
                    for (int i = 1; i <= n; i++)
                    {
                        BinaryPrimitives.WriteUInt64BigEndian(block, a);
                        Array.Copy(r, (i - 1) * 8, block, 8, 8);
                        block = aes.EncryptEcb(block, PaddingMode.None);
                        // The step counter n*j+i runs from 1 to 6n and is XORed into the high half
                        // after each encryption.
                        a = BinaryPrimitives.ReadUInt64BigEndian(block) ^ (ulong)(n * j + i);
                        Array.Copy(block, 8, r, (i - 1) * 8, 8);
                    }
            }
            // The output is the final A ahead of the blocks: 8 + 32 = 40 bytes.
            var wrapped = new byte[8 + r.Length];
            BinaryPrimitives.WriteUInt64BigEndian(wrapped, a);
            r.CopyTo(wrapped, 8);
            return wrapped;
        }
    }
}
