/*
 * Defines the Prism event type whose instances carry a single Message for subscribers to add to a
 * list.
 */
using Microsoft.Practices.Composite.Presentation.Events;
using IPhoneRecovery.Models.Messages;

namespace IPhoneRecovery.Infrastructure.Events
{
    public class MessageAddToListUpdateEvent : CompositePresentationEvent<MessageAddToListUpdateEvent>
    {
        public Message Message { get; set; }
    }
}
