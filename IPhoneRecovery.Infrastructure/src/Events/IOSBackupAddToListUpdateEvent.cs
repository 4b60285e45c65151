/*
 * Aggregator event whose payload is this class itself, carrying one device's info to add to a
 * backup list.
 */
namespace IPhoneRecovery.Infrastructure.Events
{
    using IPhoneRecovery.Models;

    using Microsoft.Practices.Composite.Presentation.Events;

    public class IOSBackupAddToListUpdateEvent
        : CompositePresentationEvent<IOSBackupAddToListUpdateEvent>
    {
        public IDeviceInfo DeviceInfo { get; set; }
    }
}
