/*
 * Holds the running program's settings as plain properties with no logic of their own; each keeps
 * its type default until set, so LicenseMode starts as None and the nullable ones as null.
 */
using IPhoneRecovery.ApplicationSettings.Licence;

namespace IPhoneRecovery.ApplicationSettings.Common
{
    public class ApplicationSettings : IApplicationSettings
    {
        public LicenseMode LicenseMode { get; set; }

        public int? RegisteredDeviceCount { get; set; }

        public AppBuildType AppBuildType { get; set; }

        public AppProductType AppProductType { get; set; }

        public System.Version Version { get; set; }

        public string AnalyticsToken { get; set; }

        public System.DateTime? AppFirstUsageDate { get; set; }
    }
}
