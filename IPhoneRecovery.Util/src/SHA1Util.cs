using System;
using System.Security.Cryptography;
using System.Text;

namespace IPhoneRecovery.Util
{
    public static class SHA1Util
    {
        /// <summary>
        /// Lower-case hex SHA-1 of the UTF-8 text: the name an iTunes backup gives the file
        /// "Domain-relative/path".
        /// </summary>
        public static string SHA1HashStringForUTF8String(string text)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
