/*
 * Payload-less composite event; the class itself is its payload type.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;

    public class BackgroundAsyncOperationStarted : CompositePresentationEvent<BackgroundAsyncOperationStarted>
    {
    }
}
