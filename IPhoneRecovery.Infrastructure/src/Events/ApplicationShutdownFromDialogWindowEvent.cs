/*
 * Declares a Prism composite presentation event whose payload type is the event class itself, so
 * subscribers receive an instance of this class.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace IPhoneRecovery.Infrastructure.Events
{
    public class ApplicationShutdownFromDialogWindowEvent : CompositePresentationEvent<ApplicationShutdownFromDialogWindowEvent>
    {
        public ApplicationShutdownFromDialogWindowEvent() : base() { }

    }
}
