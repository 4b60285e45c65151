/*
 * Maps XML rooted at InternetHistory, turning each InternetHistoryEntry element into one item in
 * Items.
 */
namespace IPhoneRecovery.InternetHistoryModule.Model
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRootAttribute("InternetHistory")]
    public class InternetHistoryContainer
    {
        [XmlElement("InternetHistoryEntry")]
        public List<InternetHistoryEntry> Items { get; set; }
    }
}
