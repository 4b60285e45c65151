/*
 * Composite event used as its own payload; its only data is a RecoveryGroup.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using IPhoneRecovery.Infrastructure.Services;

    using Microsoft.Practices.Composite.Presentation.Events;

    public class ExecuteRecoveryFromIOSDeviceEvent : CompositePresentationEvent<ExecuteRecoveryFromIOSDeviceEvent>
    {
        public RecoveryGroup RecoveryGroup { get; set; }
    }
}
