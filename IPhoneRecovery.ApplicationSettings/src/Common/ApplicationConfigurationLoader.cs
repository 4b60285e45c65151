/*
 * Derives the whole configuration for a product and build from the two enum names. Web addresses
 * go under the product's site path, files go under a per-user application-data folder named after
 * the product, and product keys take the product name as a prefix. The constructor runs Load with
 * the default product and build, so getApplicationConfiguration returns a filled object from the
 * start. Each later Load builds a new object, so code that kept the earlier instance keeps its
 * values.
 */
using System;
using System.IO;
using IPhoneRecovery.ApplicationSettings.Licence;

namespace IPhoneRecovery.ApplicationSettings.Common
{
    /// <summary>
    /// Builds the configuration of a product and build. Paths are only named here; the program
    /// creates the folders when it starts.
    /// </summary>
    public class ApplicationConfigurationLoader : IApplicationConfigurationLoader
    {
        private const string WebSite = "https://www.vendor.example/";

        private ApplicationConfiguration applicationConfiguration;

        public ApplicationConfigurationLoader()
        {
            // Views and services built by the container may read the configuration before the
            // start-up loads the configured product and build.
            Load(AppProductType.SmartPhoneRecoveryPro, AppBuildType.Client, null);
        }

        public void Load(AppProductType appProductType, AppBuildType appBuildType, System.Version version)
        {
            // The enum name is used unchanged for folders, files and keys; e.g. Standard gives the
            // folder Standard and the keys Standard-Single, Standard-Family and
            // Standard-Enterprise.
            string product = appProductType.ToString();
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string baseAppDataFolder = Path.Combine(appData, product);
            // Lower-cased only in web addresses: FamilyEdition becomes familyedition/ in every
            // product URL.
            string productSite = WebSite + product.ToLowerInvariant() + "/";
            // Only the three buy links carry it; e.g. Client gives ?build=Client.
            string build = "?build=" + appBuildType;

            // BackupDirectory, ITunesDownload and DefaultAvatarPath are the same for every
            // product, and LocalManualUrl sits next to the running program.
            applicationConfiguration = new ApplicationConfiguration
            {
                StrRegistrySubKey = product,
                FamBuyUrl = productSite + "buy/family" + build,
                FamDiscountedBuyUrl = productSite + "buy/family-discount" + build,
                EntDiscountedBuyUrl = productSite + "buy/enterprise-discount" + build,
                SupportUrl = productSite + "support",
                ITunesDownload = "https://www.apple.com/itunes/download/",
                WebManualUrl = productSite + "manual",
                LocalManualUrl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Manual.pdf"),
                UpdateUrl = productSite + "update.xml",
                BaseAppDataFolder = baseAppDataFolder,
                CustomBackupFolder = Path.Combine(baseAppDataFolder, "DeviceBackups"),
                ExtractedBackupFolder = Path.Combine(baseAppDataFolder, "ExtractedBackups"),
                BackupDirectory = Path.Combine(appData, "Apple Computer", "MobileSync", "Backup"),
                LogsFile = Path.Combine(baseAppDataFolder, "Logs", product + ".log"),
                InstalledDateLicenseFile = Path.Combine(baseAppDataFolder, "Installed.cdm"),
                LicenseSqliteDb = Path.Combine(baseAppDataFolder, "Devices.sqlite"),
                DefaultAvatarPath = "/IPhoneRecovery.ContactsModule;component/Resources/default-avatar.png",
                DnaSingleVersion = product + "-Single",
                DnaFamilyVersion = product + "-Family",
                DnaEnterpriseVersion = product + "-Enterprise",
                DnaDefaultVersion = product,
                DisplayDiscount = true,
                Discount = 20
            };
        }

        public ApplicationConfiguration getApplicationConfiguration()
        {
            return applicationConfiguration;
        }
    }
}
