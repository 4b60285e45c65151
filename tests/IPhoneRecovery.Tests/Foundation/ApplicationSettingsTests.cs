using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using Xunit;

namespace IPhoneRecovery.Tests.Foundation
{
    public class ApplicationSettingsTests
    {
        [Fact]
        public void RefusedAndUnlicensedStatesHaveNoDeviceSlotAndRankLowest()
        {
            // EDD answers a refused code with Invalid, which the licence window must see as None;
            // the start-up opens the licence window for WithoutLicenseFree.
            Assert.Equal(LicenseMode.None, LicenseMode.Invalid);
            Assert.Equal(LicenseMode.None, LicenseMode.WithoutLicenseFree);
            Assert.Equal(0, (int)LicenseMode.None);
            foreach (LicenseMode mode in System.Enum.GetValues(typeof(LicenseMode)))
                Assert.True(mode >= LicenseMode.None);
            // The trial has slots, so its slot dialogs can appear.
            Assert.True(LicenseMode.TrialMode > LicenseMode.None);
        }

        [Fact]
        public void ConfigurationExistsBeforeLoadAndFollowsTheLoadedProduct()
        {
            var loader = new ApplicationConfigurationLoader();
            Assert.Equal("SmartPhoneRecoveryPro", loader.getApplicationConfiguration().StrRegistrySubKey);

            loader.Load(AppProductType.FamilyEdition, AppBuildType.WithSync, new System.Version(2, 1));
            ApplicationConfiguration configuration = loader.getApplicationConfiguration();
            Assert.Equal("FamilyEdition", configuration.StrRegistrySubKey);
            Assert.StartsWith(configuration.BaseAppDataFolder, configuration.LicenseSqliteDb);
            Assert.Contains("LicenseSqliteDb: " + configuration.LicenseSqliteDb, configuration.convertToString());
        }
    }
}
