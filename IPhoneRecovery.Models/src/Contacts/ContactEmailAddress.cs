/*
 * An e-mail entry of a contact; LabelFormated strips the AddressBook label markers and leaves
 * labels the user typed unchanged.
 */
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.Contacts
{
    public class ContactEmailAddress
    {
        public long Identifier { get; set; }

        public string Label { get; set; }

        public string Email { get; set; }

        public string LabelFormated()
        {
            return StringUtils.FormatAbMultiValueLabel( Label );
        }
    }
}
