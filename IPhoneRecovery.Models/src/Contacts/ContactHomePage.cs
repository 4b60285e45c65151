/*
 * Carries one home page entry of a contact (URL, identifier, raw label) and returns the label
 * formatted through StringUtils.
 */
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.Contacts
{
    public class ContactHomePage
    {
        public string HomePageUrl { get; set; }        
        public long Identifier { get; set; }        
        public string Label { get; set; }
        
        public string LabelFormated()
        {
            return StringUtils.FormatAbMultiValueLabel(Label);
        }
    }
}
