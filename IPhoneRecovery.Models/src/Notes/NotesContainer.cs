/*
 * XML root for notes export: each Note becomes a Note element under Notes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IPhoneRecovery.Models.Notes
{
    [XmlRoot("Notes")]
    public class NotesContainer
    {
        [XmlElement("Note")]
        public List<Note> Items { get; set; }
    }
}
