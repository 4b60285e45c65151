using System;
using System.Linq;
using IPhoneRecovery.Models.Messages;
using System.ComponentModel;
using System.Data.SQLite;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.MessagesModule.MessagesList;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Utils;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;

namespace IPhoneRecovery.MessagesModule.Services
{
    /// <summary>
    /// Shared lookups that match message participants against the conversation contacts and the
    /// address book.
    /// </summary>
    public class AbstractIOSDBProcessor
    {
        /// <summary>
        /// True only when the stored license mode is Full.
        /// </summary>
        protected bool ResolveIfActivated()
        {
            IApplicationSettings applicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();

            if (applicationSettings.LicenseMode.Equals(LicenseMode.Full))
            {
                return true;
            }

            return false;
        }

        #region Search By Phone Number

        #region ConversationContacts

        /// <summary>
        /// Finds a specific contact within the list conversation contacts based on the phone number.
        /// </summary>
        /// <param name="phoneNumber">The phone number the contact has.</param>
        /// <returns>The contact with the specific phone number or null.</returns>
        public ConversationContact FindContactFromConversationContactsListByPhoneNumber(string phoneNumber, ref BackgroundWorker sender)
        {
            // Matches are tested in list order, and the first match is returned.
            IMessagesListViewModel messagesListViewModel = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();

            bool found = false;

            ConversationContact ret = null;

            // Go through the contacts entries of iPhoneRecovery
            foreach(ConversationContact contact in messagesListViewModel.ConversationContacts)
            {
                // Precisamos ter somente um nome associado ao numero de telefone
                if (contact.PhoneNumbers.Count == 1)
                {
                    foreach (ContactPhoneNumber p in contact.PhoneNumbers)
                    {
                        // Cancelling only stops the inner loop, so the outer scan keeps going and
                        // a cancelled search returns null unless a match was already found.
                        if (sender.CancellationPending)
                        {
                            break;
                        }

                        // Get Contact Numbers
                        // For each number associated
                        if (!String.IsNullOrEmpty(p.PhoneNumber))
                        {
                            bool areEqual = PhoneNumberUtils.AreEqual(phoneNumber, p.PhoneNumber);

                            if (areEqual)
                            {
                                found = true;
                                ret = contact;
                                break;
                            }
                        }
                    }
                }

                // Check if we can continue
                if (found)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Finds the first conversation contact with exactly one name equal to the given name,
        /// compared with the same routine used for phone numbers.
        /// </summary>
        public ConversationContact FindContactFromConversationContactsListByName(string name, ref BackgroundWorker sender)
        {
            IMessagesListViewModel messagesListViewModel = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();

            bool found = false;

            ConversationContact ret = null;

            // Go through the contacts entries of iPhoneRecovery
            foreach (ConversationContact contact in messagesListViewModel.ConversationContacts)
            {
                // Precisamos ter somente um nome associado
                if (contact.Names.Count == 1)
                {
                    foreach(string s in contact.Names)
                    {
                        if (sender.CancellationPending)
                        {
                            break;
                        }

                        // For each name associated
                        if (!String.IsNullOrEmpty(s))
                        {
                            bool areEqual = PhoneNumberUtils.AreEqual(name, s);

                            if (areEqual)
                            {
                                found = true;
                                ret = contact;
                                break;
                            }
                        }
                    }
                }

                // Check if we can continue
                if (found)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Finds a specific contact within the contacts list based on the phone number.
        /// </summary>
        /// <param name="phoneNumber">The phone number the contact has.</param>
        /// <returns>The contact with the specific phone number or null.</returns>
        public Contact FindContactFromContactsListByPhoneNumber(string phoneNumber, ref BackgroundWorker sender)
        {
            IContactsService contactsService = ServiceLocator.Current.GetInstance<IContactsService>();

            bool found = false;

            Contact ret = null;

            // Go through the contacts entries of iPhoneRecovery
            foreach (Contact contact in contactsService.ContactsAll)
            {
                // Get Contact Numbers
                // For each number associated
                foreach (ContactNumber contactNumber in contact.ContactNumbers)
                {
                    if (sender.CancellationPending)
                    {
                        break;
                    }

                    if (!String.IsNullOrEmpty(contactNumber.Number))
                    {
                        bool areEqual = PhoneNumberUtils.AreEqual(phoneNumber, contactNumber.Number);

                        if (areEqual)
                        {
                            found = true;
                            ret = contact;
                            break;
                        }
                    }
                }

                // Check if we can continue
                if (found)
                {
                    break;
                }
            }

            return ret;
        }

        #endregion

        #endregion

        #region Search By E-mail Address

        #region ConversationContacts

        /// <summary>
        /// Finds the first conversation contact with exactly one e-mail address equal to the given
        /// one; the comparison is ordinal and case-sensitive.
        /// </summary>
        public ConversationContact FindContactFromConversationContactsListByEmailAddress(string emailAddress, ref BackgroundWorker sender)
        {
            IMessagesListViewModel messagesListViewModel = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();

            bool found = false;

            ConversationContact ret = null;

            // Go through the contacts entries of iPhoneRecovery
            foreach (ConversationContact contact in messagesListViewModel.ConversationContacts)
            {
                // Precisamos ter somente um email associado
                if (contact.Emails.Count == 1)
                {
                    foreach (string em in contact.Emails)
                    {
                        if (sender.CancellationPending)
                        {
                            break;
                        }

                        // For each email associated
                        if (!String.IsNullOrEmpty(em))
                        {

                            // Throws when emailAddress is null.
                            if (emailAddress.Equals(em))
                            {
                                found = true;
                                ret = contact;
                                break;
                            }
                        }
                    }
                }

                // Check if we can continue
                if (found)
                {
                    break;
                }
            }

            return ret;
        }

        #endregion

        #region Contacts

        /// <summary>
        /// Finds a specific contact within the contacts list based on the e-mail address.
        /// </summary>
        /// <param name="emailAddress">The e-mail address the contact has.</param>
        /// <returns>The contact with the specific e-mail address or null.</returns>
        public Contact FindContactFromContactsListByEmailAddress(string emailAddress, ref BackgroundWorker sender)
        {
            IContactsService contactsService = ServiceLocator.Current.GetInstance<IContactsService>();

            bool found = false;

            Contact ret = null;

            // Go through the contacts entries of iPhoneRecovery
            foreach (Contact contact in contactsService.ContactsAll)
            {
                // For each email associated
                foreach (ContactEmailAddress c in contact.ContactEmailAddresses)
                {
                    if (sender.CancellationPending)
                    {
                        break;
                    }

                    if (!String.IsNullOrEmpty(c.Email))
                    {
                        // Exact, case-sensitive match; unlike the conversation lookup, contacts
                        // with several addresses are included here.
                        if (emailAddress.Equals(c.Email))
                        {
                            found = true;
                            ret = contact;
                            break;
                        }
                    }
                }

                // Check if we can continue
                if (found)
                {
                    break;
                }
            }

            return ret;            
        }

        #endregion

        #endregion

        /// <summary>
        /// Finds a specific contact within the contacts list whose full name contains the given name.
        /// </summary>
        /// <param name="name">The name to look for.</param>
        /// <returns>The matching contact or null.</returns>
        public Contact FindContactFromContactsListByName(string name, ref BackgroundWorker sender)
        {
            IContactsService contactsService = ServiceLocator.Current.GetInstance<IContactsService>();

            bool found = false;

            Contact ret = null;

            // Go through the contacts entries of iPhoneRecovery
            foreach (Contact contact in contactsService.ContactsAll)
            {
                // Here cancellation is checked once per contact and ends the whole scan.
                if (sender.CancellationPending)
                {
                    break;
                }

                if (!String.IsNullOrEmpty(contact.FullName))
                {
                    // This is a substring test, so a short name can match a longer full name, and
                    // the first contact in list order wins; it throws when name is null.
                    var areEqual = contact.FullName.Contains(name);

                    if (areEqual)
                    {
                        found = true;
                        ret = contact;
                        break;
                    }
                }

                // Check if we can continue
                if (found)
                {
                    break;
                }
            }

            return ret;
        }
    }
}
