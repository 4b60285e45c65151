/*
 * Holds a contact phone number with its id and raw label; LabelFormated returns the label run
 * through StringUtils.FormatAbMultiValueLabel.
 */
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.Contacts
{
    public class ContactNumber
    {
        public long Identifier { get; set; }

        public string Label { get; set; }

        public string Number { get; set; }
        
        public string LabelFormated()
        {
            return StringUtils.FormatAbMultiValueLabel( Label );
        }
    }
}
