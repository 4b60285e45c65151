using IPhoneRecovery.ApplicationSettings.Licence;

namespace IPhoneRecovery.ApplicationSettings.Common
{
    /// <summary>
    /// The settings of the running program, filled at start-up and by the licence checks.
    /// </summary>
    public interface IApplicationSettings
    {
        LicenseMode LicenseMode { get; set; }

        int? RegisteredDeviceCount { get; set; }

        AppBuildType AppBuildType { get; set; }

        AppProductType AppProductType { get; set; }

        System.Version Version { get; set; }

        string AnalyticsToken { get; set; }

        System.DateTime? AppFirstUsageDate { get; set; }
    }
}
