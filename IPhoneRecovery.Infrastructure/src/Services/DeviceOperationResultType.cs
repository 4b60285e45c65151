using IPhoneRecovery.Models.ITunesBackups;

namespace IPhoneRecovery.Infrastructure.Services
{
    /// <summary>
    /// Results from communication with iOS device.
    /// </summary>
    public enum DeviceOperationResultType
    {
        // :: device detection
        DeviceSuccessfullyFound,
        /// <summary>
        /// Detection outcomes come first, followed by backup-phase and then recovery-phase pairs.
        /// Each phase reports its own success and failure value.
        /// </summary>
        DeviceNotFound,

        // :: backup phase success/failed flags
        DeviceBackupSuccess,
        DeviceBackupFailed,
        DeviceLockdowndSuccess,
        DeviceLockdowndFailed,
        /// <summary>
        /// A separate outcome from a failed backup, so callers can tell a missing host component
        /// apart from a device error.
        /// </summary>
        DeviceSwNotInstalled,

        // :: recovery phase success/failed flags
        FilesTransferSuccessfullyFinished,
        FilesTransferFailed,
    }
}
