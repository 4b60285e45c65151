/*
 * Composite event with no fields, used as its own payload type.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using Microsoft.Practices.Composite.Presentation.Events;

    public class ExecuteRecoveryFromIOSBackupEvent : CompositePresentationEvent<ExecuteRecoveryFromIOSBackupEvent>
    {
    }
}
