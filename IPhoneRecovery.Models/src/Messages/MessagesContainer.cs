/*
 * Serializes as a Messages root with one Message element per list item.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IPhoneRecovery.Models.Messages
{
    [XmlRoot("Messages")]
    public class MessagesContainer
    {
        [XmlElement("Message")]
        public List<Message> Items { get; set; }
    }
}
