using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace IPhoneRecovery.Decryptor
{
    /// <summary>
    /// The backup key bag of an encrypted iTunes backup (Manifest.plist "BackupKeyBag"): class keys
    /// wrapped with a key derived from the backup password.
    /// </summary>
    public class KeyBag
    {
        private const int WrapPasscode = 2;

        private readonly Dictionary<string, byte[]> attributes = new Dictionary<string, byte[]>();
        private readonly Dictionary<int, Dictionary<string, byte[]>> wrappedClassKeys = new Dictionary<int, Dictionary<string, byte[]>>();
        private readonly Dictionary<int, byte[]> classKeys = new Dictionary<int, byte[]>();

        public void ParseManifestPlistToInitializeKeyBag(IDictionary manifestPlist)
        {
            var data = manifestPlist?["BackupKeyBag"] as byte[];
            if (data == null)
                return;

            // Tag (4 chars), big-endian length, value. Tags before the second UUID belong to the bag;
            // each UUID after that opens a class key.
            Dictionary<string, byte[]> classKey = null;
            for (int pos = 0; pos + 8 <= data.Length;)
            {
                var tag = Encoding.ASCII.GetString(data, pos, 4);
                var length = (int)BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(pos + 4));
                var tagValue = data.AsSpan(pos + 8, length).ToArray();
                pos += 8 + length;

                if (tag == "UUID" && attributes.ContainsKey("UUID") || classKey != null && tag != "UUID")
                {
                    if (tag == "UUID")
                        classKey = new Dictionary<string, byte[]>();
                    classKey[tag] = tagValue;
                    if (tag == "CLAS")
                        wrappedClassKeys[ToInt(tagValue)] = classKey;
                }
                else
                    attributes[tag] = tagValue;
            }
        }

        /// <summary>
        /// Unwraps the class keys with the key derived from the backup password; false when the
        /// password is wrong or the bag holds no keys.
        /// </summary>
        public bool Unlock(string password)
        {
            if (wrappedClassKeys.Count == 0 || !attributes.ContainsKey("SALT") || !attributes.ContainsKey("ITER"))
                return false;

            var passwordBytes = Encoding.UTF8.GetBytes(password ?? "");
            // iOS 10.2 and later first stretch the password with SHA-256 (DPSL/DPIC).
            if (attributes.ContainsKey("DPSL") && attributes.ContainsKey("DPIC"))
                passwordBytes = Rfc2898DeriveBytes.Pbkdf2(passwordBytes, attributes["DPSL"], ToInt(attributes["DPIC"]), HashAlgorithmName.SHA256, 32);
            var passcodeKey = Rfc2898DeriveBytes.Pbkdf2(passwordBytes, attributes["SALT"], ToInt(attributes["ITER"]), HashAlgorithmName.SHA1, 32);

            var keys = new Dictionary<int, byte[]>();
            foreach (var classKey in wrappedClassKeys)
            {
                if (!classKey.Value.ContainsKey("WPKY") || !classKey.Value.ContainsKey("WRAP"))
                    continue;
                if ((ToInt(classKey.Value["WRAP"]) & WrapPasscode) == 0)
                    continue;
                var key = AesEncryption.UnwrapKey(passcodeKey, classKey.Value["WPKY"]);
                if (key == null)
                    return false;
                keys[classKey.Key] = key;
            }
            if (keys.Count == 0)
                return false;

            classKeys.Clear();
            foreach (var key in keys)
                classKeys[key.Key] = key.Value;
            return true;
        }

        /// <summary>
        /// The file key from the mbdb record's encryption key (4-byte protection class, then the
        /// wrapped key); null when the bag is locked or has no key for that class.
        /// </summary>
        public byte[] FileDecriptionKey(int protectionClass, byte[] wrappedKey)
        {
            if (wrappedKey == null || wrappedKey.Length < 4 || !classKeys.TryGetValue(protectionClass, out var classKey))
                return null;
            return AesEncryption.UnwrapKey(classKey, wrappedKey.AsSpan(4).ToArray());
        }

        private static int ToInt(byte[] value)
        {
            return value.Length == 4 ? (int)BinaryPrimitives.ReadUInt32BigEndian(value) : 0;
        }
    }
}
