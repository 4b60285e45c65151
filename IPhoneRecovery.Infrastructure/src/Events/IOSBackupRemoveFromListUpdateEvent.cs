/*
 * Composite event used as its own payload; its only data is one IDeviceInfo.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using IPhoneRecovery.Models;

    using Microsoft.Practices.Composite.Presentation.Events;

    public class IOSBackupRemoveFromListUpdateEvent
        : CompositePresentationEvent<IOSBackupRemoveFromListUpdateEvent>
    {
        public IDeviceInfo DeviceInfo { get; set; }
    }
}
