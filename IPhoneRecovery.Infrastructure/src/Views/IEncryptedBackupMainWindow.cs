/*
 * Switches its page according to a GuiOperationState and carries the device, the recovery group
 * and a flag for being opened from the connected-devices view; its ShowDialog returns no result.
 */
using System.Security.Policy;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IEncryptedBackupMainWindow
    {
        void ShowPageAccordingToState(GuiOperationState guiOperationState);
        IDeviceInfo DeviceInfo { get; set; }
        void Hide();
        bool IsInitiatedFromConnectedIOSDevicesView { get; set; }
        RecoveryGroup CurrentRecoveryGroup { get; set; }
        void ShowDialog();
    }
}
