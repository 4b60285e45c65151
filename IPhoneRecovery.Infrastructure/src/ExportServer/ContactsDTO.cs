using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Contacts written to contacts.json.
    /// </summary>
    public class ContactsDTO
    {
        public List<ContactDTO> Contacts { get; set; }
    }
}
