/*
 * Encrypts and decrypts strings, byte arrays and integers with Rijndael under a caller-supplied
 * key and IV, and each method builds its own cipher and in-memory CryptoStream. With the platform
 * defaults (CBC mode, PKCS7 padding, 16-byte blocks), every encrypted output is padded to a
 * multiple of 16 bytes, so a 4-byte int becomes 16 encrypted bytes. Strings travel as UTF-16 and
 * integers as little-endian bytes. EncryptLong pairs with DecryptLong, and EncryptStr with
 * DecryptString.
 */
namespace IPhoneRecovery.Infrastructure.Cryptography
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    public class CryptoClass
    {
        //Needs to be 16 bytes long
        private byte[] _initVector = new byte[16];

        public static byte[] EncryptStr(string plaintext, byte[] key, byte[] iv)
        {
            byte[] plainTextBytes = Encoding.Unicode.GetBytes(plaintext);
            MemoryStream ms = new MemoryStream();
            Rijndael RijndaelCipher = Rijndael.Create();
            // The key must be 16, 24 or 32 bytes and the IV 16 bytes, or these setters throw a
            // CryptographicException. An empty plaintext still produces one full padding block.
            RijndaelCipher.Key = key;
            RijndaelCipher.IV = iv;
            var cs = new CryptoStream(ms,
               RijndaelCipher.CreateEncryptor(),
               CryptoStreamMode.Write);
            cs.Write(plainTextBytes, 0, plainTextBytes.Length);
            // Closing the CryptoStream flushes the final padded block into ms; reading ms before
            // this would leave that block out. ToArray still works after the MemoryStream has been
            // closed along with it.
            cs.Close();
            byte[] encryptedBytes = ms.ToArray();
            return encryptedBytes;
        }

        public static byte[] DecryptStr(string plaintext, byte[] key, byte[] iv)
        {
            byte[] plainTextBytes = Encoding.Unicode.GetBytes(plaintext);
            MemoryStream ms = new MemoryStream();
            Rijndael RijndaelCipher = Rijndael.Create();
            RijndaelCipher.Key = key;
            RijndaelCipher.IV = iv;
            var cs = new CryptoStream(ms,
               RijndaelCipher.CreateDecryptor(),
               CryptoStreamMode.Write);
            cs.Write(plainTextBytes, 0, plainTextBytes.Length);
            cs.Close();
            byte[] encryptedBytes = ms.ToArray();
            return encryptedBytes;
        }

        public static byte[] EncryptByte(byte[] content, byte[] key, byte[] iv)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael RijndaelCipher = Rijndael.Create();
            RijndaelCipher.Key = key;
            RijndaelCipher.IV = iv;
            var cs = new CryptoStream(ms,
               RijndaelCipher.CreateEncryptor(),
               CryptoStreamMode.Write);
            cs.Write(content, 0, content.Length);
            cs.Close();
            byte[] encryptedBytes = ms.ToArray();
          
            return encryptedBytes;
        }

        /// <summary>
        /// The padding check runs when cs.Close() flushes the last block. So a wrong key, or input
        /// whose length is not a multiple of 16, surfaces as a CryptographicException at Close, not
        /// at Write.
        /// </summary>
        public static byte[] DecryptByte(byte[] content, byte[] key, byte[] iv)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael RijndaelCipher = Rijndael.Create();
            RijndaelCipher.Key = key;
            RijndaelCipher.IV = iv;
            var cs = new CryptoStream(ms,
               RijndaelCipher.CreateDecryptor(),
               CryptoStreamMode.Write);
            cs.Write(content, 0, content.Length);
            cs.Close();
            byte[] encryptedBytes = ms.ToArray();
            return encryptedBytes;
        }

        public static byte[] EncryptInt(int plaintext, byte[] key, byte[] iv)
        {
            byte[] ptbytes = new byte[4];
            for (int i = 0; i < ptbytes.Length; i++)
            {
                // The lowest byte is stored first, so 0x01020304 becomes 04 03 02 01.
                ptbytes[i] = (byte)((plaintext >> (8 * i)) & 0xff);
            }
            MemoryStream ms = new MemoryStream();
            Rijndael RijndaelCipher = Rijndael.Create();
            RijndaelCipher.Key = key;
            RijndaelCipher.IV = iv;
            var cs = new CryptoStream(ms,
               RijndaelCipher.CreateEncryptor(),
               CryptoStreamMode.Write);
            cs.Write(ptbytes, 0, ptbytes.Length);
            cs.Close();
            byte[] encryptedBytes = ms.ToArray();
            return encryptedBytes;
        }

        public static byte[] EncryptLong(long plaintext, byte[] key, byte[] iv)
        {
            byte[] ptbytes = new byte[8];
            for (int i = 0; i < ptbytes.Length; i++)
            {
                // This uses the same little-endian layout over 8 bytes, which is the order
                // DecryptLong reads it back in.
                ptbytes[i] = (byte)((plaintext >> (8 * i)) & 0xff);
            }
            MemoryStream ms = new MemoryStream();
            Rijndael RijndaelCipher = Rijndael.Create();
            RijndaelCipher.Key = key;
            RijndaelCipher.IV = iv;
            var cs = new CryptoStream(ms,
               RijndaelCipher.CreateEncryptor(),
               CryptoStreamMode.Write);
            cs.Write(ptbytes, 0, ptbytes.Length);
            cs.Close();
            byte[] encryptedBytes = ms.ToArray();
            return encryptedBytes;
        }

        /// <summary>
        /// Expects ciphertext whose decrypted form is at least 8 bytes; a shorter result makes the
        /// loop index past the end of the array. Bytes after the eighth are ignored.
        /// </summary>
        public static long DecryptLong(byte[] ptbytes, byte[] key, byte[] iv)
        {
            long num = 0;
            using (MemoryStream ms = new MemoryStream())
            {
                Rijndael RijndaelCipher = Rijndael.Create();
                RijndaelCipher.Key = key;
                RijndaelCipher.IV = iv;
                var cs = new CryptoStream(ms,
                   RijndaelCipher.CreateDecryptor(),
                   CryptoStreamMode.Write);
                cs.Write(ptbytes, 0, ptbytes.Length);
                cs.Close();
                byte[] encryptedBytes = ms.ToArray();
                for (int index = 0; index < 8; index++)//8是long类型的字节数
                {
                    // The loop walks from byte 7 down to byte 0, shifting left each time, so byte
                    // 0 ends up lowest. For decrypted bytes 04 03 02 01 00 00 00 00 the result is
                    // 0x01020304.
                    num = num << 8;
                    num = (num | (long)(encryptedBytes[7 - index] & 0xff));
                }
                return num;
            }
        }

        /// <summary>
        /// Any failure inside the try, including a bad key size or invalid padding, is caught. In
        /// that case the input bytes themselves are returned, read as UTF-16 text.
        /// </summary>
        public static String DecryptString(byte[] ptbytes, byte[] key, byte[] iv)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    Rijndael RijndaelCipher = Rijndael.Create();
                    RijndaelCipher.Key = key;
                    RijndaelCipher.IV = iv;
                    var cs = new CryptoStream(ms, RijndaelCipher.CreateDecryptor(),
                        CryptoStreamMode.Write);
                    cs.Write(ptbytes, 0, ptbytes.Length);
                    cs.Close();
                    byte[] encryptedBytes = ms.ToArray();
                    return Encoding.Unicode.GetString(encryptedBytes);
                }
            }
            catch (Exception)
            {
                return Encoding.Unicode.GetString(ptbytes);
            }
        }
    }
}
