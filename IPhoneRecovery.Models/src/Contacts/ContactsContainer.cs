/*
 * XML root for a contact list, written as a Contacts element with one Contact element per list
 * item and no wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IPhoneRecovery.Models.Contacts
{
    [XmlRoot("Contacts")]
    public class ContactsContainer
    {
         [XmlElement("Contact")]
        public List<Contact> Items { get; set; }

    }
}
