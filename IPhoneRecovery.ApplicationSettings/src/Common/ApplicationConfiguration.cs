using System;
using System.Linq;

namespace IPhoneRecovery.ApplicationSettings.Common
{
    /// <summary>
    /// Web addresses, folders and files of the running product and build.
    /// </summary>
    public class ApplicationConfiguration
    {
        /// <summary>The product name: prefix of the skin image names and the settings folder name.</summary>
        public string StrRegistrySubKey { get; set; }

        public string FamBuyUrl { get; set; }
        public string FamDiscountedBuyUrl { get; set; }
        public string EntDiscountedBuyUrl { get; set; }
        public string SupportUrl { get; set; }
        public string ITunesDownload { get; set; }
        public string WebManualUrl { get; set; }
        public string LocalManualUrl { get; set; }
        public string UpdateUrl { get; set; }

        public string BaseAppDataFolder { get; set; }
        /// <summary>Device backups made by the program; emptied at each start.</summary>
        public string CustomBackupFolder { get; set; }
        /// <summary>Decrypted backups and full-size images; emptied at each start.</summary>
        public string ExtractedBackupFolder { get; set; }
        /// <summary>Where iTunes keeps its backups.</summary>
        public string BackupDirectory { get; set; }
        public string LogsFile { get; set; }
        public string InstalledDateLicenseFile { get; set; }
        public string LicenseSqliteDb { get; set; }
        public string DefaultAvatarPath { get; set; }

        /// <summary>Software DNA product keys, tried in this order.</summary>
        public string DnaSingleVersion { get; set; }
        public string DnaFamilyVersion { get; set; }
        public string DnaEnterpriseVersion { get; set; }
        public string DnaDefaultVersion { get; set; }

        /// <summary>Offer the discount when an unlicensed user closes the program.</summary>
        public bool DisplayDiscount { get; set; }
        /// <summary>The discount in percent.</summary>
        public int Discount { get; set; }

        public string convertToString()
        {
            return string.Join(Environment.NewLine, GetType().GetProperties().Select(property => property.Name + ": " + property.GetValue(this)));
        }
    }
}
