using IPhoneRecovery.Models.Contacts;
using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Builds export records from contacts.
    /// </summary>
    public class ContactsDTOConverter
    {
        /// <summary>
        /// Null text fields become empty strings; numbers, e-mails and addresses use the export texts.
        /// </summary>
        public static ContactDTO ToDTO(Contact contact)
        {
            var contactDTO = new ContactDTO();
            contactDTO.Name = contact.FullName ?? string.Empty;
            contactDTO.Organization = contact.Organization ?? string.Empty;
            contactDTO.Phone = contact.ContactNumbersTextExport;
            contactDTO.Email = contact.ContactEmailAddressesText;
            contactDTO.Address = contact.ContactAddressesTextExport;
            return contactDTO;
        }

        public static ContactsDTO ConvertAll(List<Contact> contacts)
        {
            var contactsDTO = new ContactsDTO();
            contactsDTO.Contacts = new List<ContactDTO>();
            foreach (Contact contact in contacts)
            {
                contactsDTO.Contacts.Add(ToDTO(contact));
            }

            return contactsDTO;
        }

        /// <summary>
        /// Keeps only checked contacts. An empty selection returns an empty list, not null.
        /// </summary>
        public static ContactsDTO ConvertAllChecked(List<Contact> contacts)
        {
            var contactsDTO = new ContactsDTO();
            contactsDTO.Contacts = new List<ContactDTO>();
            foreach (Contact contact in contacts)
            {
                if (contact.IsChecked)
                {
                    contactsDTO.Contacts.Add(ToDTO(contact));
                }
            }

            return contactsDTO;
        }
    }
}
