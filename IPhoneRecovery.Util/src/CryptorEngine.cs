using System;
using System.Security.Cryptography;
using System.Text;

namespace IPhoneRecovery.Util
{
    /// <summary>
    /// Deterministic TripleDES (ECB, PKCS7) text cipher for the licence files and the device
    /// licence database; the same text always gives the same Base64, so encrypted columns can be
    /// compared in SQL.
    /// </summary>
    public static class CryptorEngine
    {
        private const string SecurityKey = "IPhoneRecoveryCryptorKey";

        // DeviceManager's SQL names the stored "NOT ASSIGNED" by this fixed text, so that one value
        // maps to it both ways; every other value goes through the cipher.
        private const string NotAssigned = "NOT ASSIGNED";
        private const string NotAssignedMarker = "X8Y73fcPr6hs+1l5ruLiIQ==";

        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            if (toEncrypt == null)
                return null;
            if (toEncrypt == NotAssigned)
                return NotAssignedMarker;
            byte[] data = Encoding.UTF8.GetBytes(toEncrypt);
            using (TripleDES tripleDes = CreateCipher(useHashing))
            {
                return Convert.ToBase64String(tripleDes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string cipherString, bool useHashing)
        {
            if (cipherString == null)
                return null;
            if (cipherString == NotAssignedMarker)
                return NotAssigned;
            byte[] data = Convert.FromBase64String(cipherString);
            using (TripleDES tripleDes = CreateCipher(useHashing))
            {
                return Encoding.UTF8.GetString(tripleDes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static TripleDES CreateCipher(bool useHashing)
        {
            byte[] key = Encoding.UTF8.GetBytes(SecurityKey);
            TripleDES tripleDes = TripleDES.Create();
            tripleDes.Key = useHashing ? MD5.HashData(key) : key;
            tripleDes.Mode = CipherMode.ECB;
            tripleDes.Padding = PaddingMode.PKCS7;
            return tripleDes;
        }
    }
}
