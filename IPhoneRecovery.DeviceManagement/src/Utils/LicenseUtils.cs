using System.Text.RegularExpressions;
using IPhoneRecovery.ApplicationSettings.Licence;

namespace IPhoneRecovery.DeviceManagement.Utils
{
    /// <summary>
    /// Activation code formats: a Software DNA code is 16 letters or digits in groups of four
    /// (dashes optional) and starts with its product prefix; an EDD licence key is 32 hex digits.
    /// </summary>
    public static class LicenseUtils
    {
        static readonly Regex softworkzCode = new Regex("^[a-zA-Z0-9]{4}(-?[a-zA-Z0-9]{4}){3}$");
        static readonly Regex eddCode = new Regex("^[a-fA-F0-9]{32}$");

        public static bool IsActivationCodeValidFromValidProvider(string activationCode, out string provider)
        {
            provider = string.Empty;
            if (activationCode == null)
                return false;
            if (softworkzCode.IsMatch(activationCode))
                provider = "Softworkz";
            else if (eddCode.IsMatch(activationCode))
                provider = "EDD";
            return provider.Length > 0;
        }

        /// <summary>
        /// The same modes per prefix as DeviceLicenceManagementMainWindow.ProcessSoftworkzActivationCode:
        /// "ent" is the enterprise licence, every other code ("sin", "fam", ...) the single-user one.
        /// </summary>
        public static LicenseMode GetLicenseModeForValidActivationCode(string activationCode)
        {
            switch (activationCode.Length >= 3 ? activationCode.Substring(0, 3).ToLower() : activationCode)
            {
                case "ent":
                    return LicenseMode.GUI_Commercial_Enterprise;
                default:
                    return LicenseMode.GUI_Commercial_SingleUser;
            }
        }
    }
}
