using System.Linq;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.Notes
{
    /// <summary>
    /// A ZNOTEBODY row (or the text of an iOS 9 ZICNOTEDATA row); Owner is the note it belongs to.
    /// </summary>
    public class NoteBody : IRecoveryObject
    {
        public long RowId { get; set; }

        public bool Recovered { get; set; }

        public long Owner { get; set; }

        public string Content { get; set; }

        public string PlainContent { get; set; }

        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var noteBody = (NoteBody)recoveryObject;

            return noteBody.Owner == Owner && string.CompareOrdinal(noteBody.Content, Content) == 0;
        }

        /// <summary>
        /// Makes a recovered note of a body no note claimed: the first non-empty line of the text
        /// is the title, the other lines the summary. The dates are unknown.
        /// </summary>
        public Note ParseContentToGetNote()
        {
            var lines = (PlainContent ?? Content ?? string.Empty).Split('\n')
                .Select(line => line.Trim()).Where(line => line.Length > 0).ToList();

            return new Note
            {
                Title = lines.Count > 0 ? lines[0] : string.Empty,
                Summary = string.Join(" ", lines.Skip(1)),
                CreationDate = StringUtils.EmptyStringHyphen,
                ModificationDate = StringUtils.EmptyStringHyphen,
                NoteBodyId = Owner,
                NoteBody = this,
                Recovered = true
            };
        }
    }
}
