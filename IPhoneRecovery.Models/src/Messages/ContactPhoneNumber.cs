/*
 * Holds a number string with its country, a phone-number flag and the parsed PhoneNumbers value.
 */
using PhoneNumbers;

namespace IPhoneRecovery.Models.Messages
{
    public class ContactPhoneNumber
	{
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
        public bool IsPhoneNumber { get; set; }
        public PhoneNumber GooglePhoneNumber { get; set; }
	}
}
