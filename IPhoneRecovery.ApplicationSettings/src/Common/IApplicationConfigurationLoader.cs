/*
 * Loads the configuration for a product and build; getApplicationConfiguration returns the latest
 * one loaded.
 */
using IPhoneRecovery.ApplicationSettings.Licence;

namespace IPhoneRecovery.ApplicationSettings.Common
{
    public interface IApplicationConfigurationLoader
    {
        void Load(AppProductType appProductType, AppBuildType appBuildType, System.Version version);

        ApplicationConfiguration getApplicationConfiguration();
    }
}
