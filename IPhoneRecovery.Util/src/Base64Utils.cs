using System;
using System.Text;

namespace IPhoneRecovery.Util
{
    public static class Base64Utils
    {
        /// <summary>
        /// Base64 back to text: UTF-8 for text written on Linux/macOS (the device, iTunes for Mac),
        /// UTF-16 for text written by Windows. A missing value (null) is no value: null.
        /// </summary>
        public static string DecodeFrom64(string encodedData, bool isLinuxBase)
        {
            if (encodedData == null)
                return null;
            byte[] data = Convert.FromBase64String(encodedData);
            return (isLinuxBase ? Encoding.UTF8 : Encoding.Unicode).GetString(data);
        }
    }
}
