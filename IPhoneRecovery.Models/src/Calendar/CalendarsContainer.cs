/*
 * XML root "Calendars"; each Appointment in Items becomes an "Appointment" element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IPhoneRecovery.Models.Calendar
{
    [XmlRoot("Calendars")]
    public class CalendarsContainer
    {
        [XmlElement("Appointment")]
        public List<Appointment> Items { get; set; }
    }
}
