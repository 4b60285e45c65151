using PhoneNumbers;

namespace IPhoneRecovery.Infrastructure.Utils
{
    /// <summary>
    /// Phone number checks over libphonenumber.
    /// </summary>
    public static class PhoneNumberUtils
    {
        /// <summary>
        /// True for text shaped like a phone number (digits with optional +, spaces, dashes,
        /// brackets); false for e-mail addresses, names and empty text.
        /// </summary>
        public static bool IsPhoneNumber(string address)
        {
            return !string.IsNullOrEmpty(address) && PhoneNumberUtil.IsViablePhoneNumber(address);
        }

        /// <summary>
        /// Two numbers match when they are the same number however written, e.g. "+1 555 123 4567"
        /// and "555-123-4567". Text that is not a number, such as a name, must be equal as it is.
        /// </summary>
        public static bool AreEqual(this string first, string second)
        {
            if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
                return string.Equals(first, second);

            PhoneNumberUtil.MatchType match = PhoneNumberUtil.GetInstance().IsNumberMatch(first, second);
            if (match == PhoneNumberUtil.MatchType.NOT_A_NUMBER)
                return string.Equals(first, second);
            return match != PhoneNumberUtil.MatchType.NO_MATCH;
        }
    }
}
