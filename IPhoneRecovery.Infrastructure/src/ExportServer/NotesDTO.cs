using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Notes written to notes.json.
    /// </summary>
    public class NotesDTO
    {
        public List<NoteDTO> Notes { get; set; }
    }
}
