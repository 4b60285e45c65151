/*
 * XML root written as a WhatsAppContacts element with one WhatsAppContact element per list item
 * and no wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IPhoneRecovery.Models
{
    [XmlRoot("WhatsAppContacts")]
    public class WhatsAppContactsContainer
    {
        [XmlElement("WhatsAppContact")]
        public List<WhatsAppContact> Items { get; set; }
    }
}
