/*
 * Decrypts backup file data and unwraps AES-wrapped keys with the .NET Aes class. DecryptFile
 * streams the input through a CBC decryptor into a newly created output file; if the PKCS7 padding
 * at the end is invalid, the copy throws.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Security.Cryptography;

namespace IPhoneRecovery.Decryptor
{
    /// <summary>
    /// AES as iTunes backups use it: RFC 3394 key unwrap and AES-256-CBC file data with a zero IV.
    /// </summary>
    public static class AesEncryption
    {
        public static void DecryptFile(string inputPath, string outputPath, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = new byte[16];
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var input = File.OpenRead(inputPath))
                using (var decrypted = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var output = File.Create(outputPath))
                    decrypted.CopyTo(output);
            }
        }

        /// <summary>RFC 3394 AES key unwrap; null when the integrity check fails.</summary>
        public static byte[] UnwrapKey(byte[] kek, byte[] wrapped)
        {
            if (kek == null || wrapped == null || wrapped.Length < 24 || wrapped.Length % 8 != 0)
                return null;
            // n is the number of 64-bit key blocks. A 40-byte wrapped AES-256 key gives n = 4, and
            // so 6 × 4 = 24 decrypt steps.
            int n = wrapped.Length / 8 - 1;
            ulong a = BinaryPrimitives.ReadUInt64BigEndian(wrapped);
            var r = wrapped.AsSpan(8).ToArray();
            var block = new byte[16];
            using (var aes = Aes.Create())
            {
                aes.Key = kek;
                for (int j = 5; j >= 0; j--)
                    for (int i = n; i >= 1; i--)
                    {
                        // The step counter t = n·j + i is XORed into A before each decrypt,
                        // undoing the wrap order. With n = 4 the first step uses t = 24 and the
                        // last uses t = 1.
                        BinaryPrimitives.WriteUInt64BigEndian(block, a ^ (ulong)(n * j + i));
                        Array.Copy(r, (i - 1) * 8, block, 8, 8);
                        block = aes.DecryptEcb(block, PaddingMode.None);
                        a = BinaryPrimitives.ReadUInt64BigEndian(block);
                        Array.Copy(block, 8, r, (i - 1) * 8, 8);
                    }
            }
            // A must come back to the RFC 3394 default value 0xA6A6A6A6A6A6A6A6. A wrong
            // key-encryption key almost never produces it, so null signals a wrong password or
            // key.
            return a == 0xA6A6A6A6A6A6A6A6 ? r : null;
        }
    }
}
