/*
 * Declares a composite presentation event with no members, typed on itself.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace IPhoneRecovery.Infrastructure.Events
{
    public class UpdateWhatsAppListViewEvent : CompositePresentationEvent<UpdateWhatsAppListViewEvent> { }
}
