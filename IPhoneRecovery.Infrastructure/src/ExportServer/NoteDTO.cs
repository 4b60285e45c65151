/*
 * A serializable record for one exported note, holding its title, body, and creation and
 * modification dates as strings.
 */
namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// One exported note.
    /// </summary>
    public class NoteDTO
    {
        public string Title { get; set; }
        public string Note { get; set; }
        public string CreationDate { get; set; }
        public string ModificationDate { get; set; }
    }
}
