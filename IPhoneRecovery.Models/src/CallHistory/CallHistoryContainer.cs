/*
 * XML root for call history export: each item becomes a CallHistory element under CallHistories.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IPhoneRecovery.Models.CallHistory
{
    [XmlRoot("CallHistories")]
    public class CallHistoryContainer
    {
        [XmlElement("CallHistory")]
        public List<CallHistory> Items { get; set; }
    }
}
