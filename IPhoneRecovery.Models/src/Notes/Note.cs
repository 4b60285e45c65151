/*
 * A note for display, export and recovery. The CustomExport properties are the export columns in
 * OrderIndex order. XmlIgnore keeps the raw values, the body link and the selection state out of
 * XML. IsChecked raises PropertyChanged so that bindings see the change.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using IPhoneRecovery.Models.Export;

namespace IPhoneRecovery.Models.Notes
{
    /// <summary>
    /// A ZNOTE row; its text is in NoteBody (ZNOTEBODY, joined through ZBODY = NoteBodyId).
    /// </summary>
    public class Note : INotifyPropertyChanged, IRecoveryObject
    {
        [XmlIgnore]
        public long RowId { get; set; }

        [XmlIgnore]
        public bool Recovered { get; set; }

        [CustomExport(OrderIndex = 1)]
        public string Title { get; set; }

        [CustomExport(OrderIndex = 2)]
        public string Summary { get; set; }

        [CustomExport(OrderIndex = 3)]
        public string CreationDate { get; set; }

        [CustomExport(OrderIndex = 4)]
        public string ModificationDate { get; set; }

        [XmlIgnore]
        public double OriginalCreationDate { get; set; }

        [XmlIgnore]
        public double OriginalModificationDate { get; set; }

        [XmlIgnore]
        public long NoteBodyId { get; set; }

        [XmlIgnore]
        public NoteBody NoteBody { get; set; }

        /// <summary>
        /// The plain text of the body; empty when the note has no body.
        /// </summary>
        [CustomExport(OrderIndex = 5)]
        public string NoteBodyContent
        {
            get
            {
                // A missing body or missing plain text gives an empty string, so export and XML
                // never get null.
                if (NoteBody == null || NoteBody.PlainContent == null)
                    return string.Empty;
                return NoteBody.PlainContent;
            }
            // The setter ignores writes. XmlSerializer only serializes public properties that can
            // be read and written, so the text is still written to XML but dropped on reading.
            set { }
        }

        /// <summary>
        /// Notes match on title, summary and creation date, compared ordinally. A non-Note
        /// argument throws InvalidCastException.
        /// </summary>
        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var note = (Note)recoveryObject;

            if (string.CompareOrdinal(note.Title, Title) != 0)
                return false;
            if (string.CompareOrdinal(note.Summary, Summary) != 0)
                return false;
            // Body text and ModificationDate play no part, so notes that differ only in their text
            // still match.
            return string.CompareOrdinal(note.CreationDate, CreationDate) == 0;
        }

        [XmlIgnore]
        private bool isChecked;

        [XmlIgnore]
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                // The event is raised after the field is stored, so handlers read the new value.
                // It is raised even when the value did not change.
                OnPropertyChanged("IsChecked");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local makes the null check and the call use the same
            // delegate, even if a handler unsubscribes in between.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
