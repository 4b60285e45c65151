// Stand-in for Software DNA by softworkz (the DNA licence wrapper). The licence server is not reached, so
// every validate, query, activate, reactivate and password call answers the refusal code; nothing makes
// it accept, and no activation code is ever held.
namespace softworkz
{
    public enum Localization
    {
        English
    }

    public static class Constants
    {
        public const int DNA_OK = 0;
    }

    public static class DNA
    {
        /// <summary>Never DNA_OK, nor 8 or 9 (activation / reactivation needed): the product stays unlicensed.</summary>
        private const int LicenceServerUnavailable = 1;

        /// <summary>The licence file is neither read nor written: nothing is ever activated.</summary>
        public static void DNA_SetCDMPathName(string pathName)
        {
        }

        /// <summary>The error texts exist in English only.</summary>
        public static void DNA_SetLanguage(int languageId)
        {
        }

        public static int DNA_Validate(string productKey)
        {
            return LicenceServerUnavailable;
        }

        public static int DNA_Query(string productKey, string activationCode)
        {
            return LicenceServerUnavailable;
        }

        public static int DNA_Activate(string productKey, string activationCode, string password, string email)
        {
            return LicenceServerUnavailable;
        }

        public static int DNA_Reactivate(string productKey, string activationCode, string password, string newPassword)
        {
            return LicenceServerUnavailable;
        }

        public static int DNA_SendPassword(string productKey, string activationCode)
        {
            return LicenceServerUnavailable;
        }

        /// <summary>No licence is ever validated, so no parameter (e.g. ACTIVATION_CODE) has a value.</summary>
        public static string DNA_Param(string name)
        {
            return string.Empty;
        }

        public static string DNA_Error(int error)
        {
            if (error == Constants.DNA_OK)
                return "OK";
            if (error == LicenceServerUnavailable)
                return "The licence server could not be reached. The product is not activated.";
            return "Licence error " + error + ".";
        }
    }
}
