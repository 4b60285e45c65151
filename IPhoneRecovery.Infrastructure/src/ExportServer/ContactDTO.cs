/*
 * Text-only contact record filled by ContactsDTOConverter, which turns a null name or organization
 * into an empty string.
 */
namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// One exported contact.
    /// </summary>
    public class ContactDTO
    {
        public string Name { get; set; }
        public string Organization { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
    }
}
