using System;
using System.Globalization;
using System.IO;

namespace IPhoneRecovery.Util
{
    public static class TrialVersionUtils
    {
        /// <summary>
        /// The date of the first run, kept encrypted in the given file. The first call writes the
        /// current time; later calls read it back. A file that cannot be read or decrypted gives
        /// null, which the trial treats as expired.
        /// </summary>
        public static DateTime? ReadOrCreateInstalledDateLicenseFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    string date = CryptorEngine.Decrypt(File.ReadAllText(filePath).Trim(), true);
                    return DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                DateTime installedDate = DateTime.Now;
                File.WriteAllText(filePath, CryptorEngine.Encrypt(installedDate.ToString("o", CultureInfo.InvariantCulture), true));
                return installedDate;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
