/*
 * Composite event, its own payload type, with no data of its own.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;

    public class BackgroundAsyncOperationCompleted : CompositePresentationEvent<BackgroundAsyncOperationCompleted>
    {
    }
}
