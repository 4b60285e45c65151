/*
 * XML root written as a ReportInfoRoot element with one ReportInfo element per list item and no
 * wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IPhoneRecovery.Models.ReportInfo
{
    [XmlRoot("ReportInfoRoot")]
    public class ReportInfoContainer
    {
        [XmlElement("ReportInfo")]
        public List<ReportInfo> Items { get; set; }
    }
}
