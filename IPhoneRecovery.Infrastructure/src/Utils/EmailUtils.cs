using System;
using System.Net.Mail;

namespace IPhoneRecovery.Infrastructure.Utils
{
    public static class EmailUtils
    {
        /// <summary>
        /// True for a single plain address such as "name@example.com"; false for empty text, text
        /// without a valid local part and domain, or an address with a display name.
        /// </summary>
        public static bool IsEmailAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return false;
            try
            {
                return new MailAddress(address).Address == address.Trim();
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
