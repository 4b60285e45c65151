/*
 * Holds the list of backups as an ObservableCollection, so bound views see items added and
 * removed, along with the selected device and a call that refreshes the current device info.
 */
using System.Collections.ObjectModel;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IChooseIOSBackupControlViewModel
    {
        IChooseIOSBackupControlView View { get; }
        ObservableCollection<IDeviceInfo> DeviceInfoItems { get; set; }
        IDeviceInfo CurrentDeviceInfo { get; set; }
        void RefreshCurrentDeviceInfo();
    }
}
