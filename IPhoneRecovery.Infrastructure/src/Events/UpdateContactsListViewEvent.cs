/*
 * Aggregator event whose payload carries a list of Contact objects for a contacts list view to
 * show.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using System.Collections.Generic;

    using IPhoneRecovery.Models.Contacts;

    using Microsoft.Practices.Composite.Presentation.Events;

    public class UpdateContactsListViewEvent : CompositePresentationEvent<UpdateContactsListViewEvent>
    {
        public List<Contact> Contacts { get; set; }
    }
}
