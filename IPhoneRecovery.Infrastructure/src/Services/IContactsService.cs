/*
 * Extends the recovery module contract with contact lookup by phone number or by long row id, a
 * connection string built from a device passed by reference, the full contact list and four
 * read-only counts.
 */
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.Contacts;
using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.Services
{
    public interface IContactsService : IRecoveryModule
    {
        Contact FindContactByPhoneNumber(string phoneNumber);
        Contact FindContactByContactRowId(long contactRowId);
        string ConnectionString(ref IDeviceInfo device);
        List<Contact> ContactsAll { get; set; }

        int DisplayedRecoveredMessages { get; }
        int DisplayedRecoveredCallHistory { get; }
        int DisplayedRetrievedMessages { get; }
        int DisplayedRetrievedCallHistory { get; }
    }
}
