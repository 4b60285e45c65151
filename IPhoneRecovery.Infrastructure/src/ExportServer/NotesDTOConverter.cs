using IPhoneRecovery.Models.Notes;
using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Builds export records from notes.
    /// </summary>
    public class NotesDTOConverter
    {
        /// <summary>
        /// Null text fields become empty strings.
        /// </summary>
        public static NoteDTO ToDTO(Note note)
        {
            var noteDTO = new NoteDTO();
            noteDTO.Title = note.Title ?? string.Empty;
            noteDTO.Note = note.NoteBodyContent;
            noteDTO.CreationDate = note.CreationDate ?? string.Empty;
            noteDTO.ModificationDate = note.ModificationDate ?? string.Empty;
            return noteDTO;
        }

        public static NotesDTO ConvertAll(List<Note> notes)
        {
            var notesDTO = new NotesDTO();
            notesDTO.Notes = new List<NoteDTO>();
            foreach (Note note in notes)
            {
                notesDTO.Notes.Add(ToDTO(note));
            }

            return notesDTO;
        }

        /// <summary>
        /// Keeps only checked notes. An empty selection returns an empty list, not null.
        /// </summary>
        public static NotesDTO ConvertAllChecked(List<Note> notes)
        {
            var notesDTO = new NotesDTO();
            notesDTO.Notes = new List<NoteDTO>();
            foreach (Note note in notes)
            {
                if (note.IsChecked)
                {
                    notesDTO.Notes.Add(ToDTO(note));
                }
            }

            return notesDTO;
        }
    }
}
