/*
 * Declares how recovery of a device is started: a recover call taking the current device by
 * reference, separate device and backup entry points, a from-device flag, the display mode and the
 * current device.
 */
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Models.ITunesBackups;
using Microsoft.Practices.Composite.Presentation.Regions;
using IPhoneRecovery.Models;

namespace IPhoneRecovery.Infrastructure.Services
{
    public interface IDeviceLicenseManagementService
    {
        void Recover(ref IDeviceInfo currentDeviceInfo);

        void AssignDeviceAction();

        bool IsRecoveryFromDevice { get; set; }

        void RecoverFromDevice();

        void RecoverFromBackup();

        DeviceDisplayMode CurrentDeviceDisplayMode { get; set; }

        IDeviceInfo CurrentDeviceInfo { get; set; }
    }
}
