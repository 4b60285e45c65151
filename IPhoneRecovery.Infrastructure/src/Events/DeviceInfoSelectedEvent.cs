/*
 * Declares a composite presentation event that carries a string payload.
 */
using Microsoft.Practices.Composite.Presentation.Events;

namespace IPhoneRecovery.Infrastructure.Events
{
    public class DeviceInfoSelectedEvent : CompositePresentationEvent<string>
    {
    }
}
