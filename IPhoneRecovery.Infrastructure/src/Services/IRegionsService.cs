/*
 * Declares region setup and the start of recovery for the main window, holding a BackgroundWorker
 * and a WPF Dispatcher for the recovery run, a callback that takes a percentage, the current
 * device, SQLite table signatures, and calls for upgrade and for rescanning after activation.
 */
using System.ComponentModel;
using System.Resources;
using System.Windows.Threading;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;

namespace IPhoneRecovery.Infrastructure.Services
{
    public interface IRegionsService
    {
        SQLiteTableSignatures SqLiteTableSignatures { get; set; }
        void InitiateMainCenterContentRegion();
        void LoadMainModuleButtonsAndView();
        void InitiateRecoveryFromBackup(bool runRecoveryAlgorithms);
        BackgroundWorker RecoveryBackgroundWorker { get; set; }
        Dispatcher CurrentDispatcher { get; set; }
        void BackupDevice_ProgressChanged(int percentage);
        IDeviceInfo DeviceInfo { get; set; }
        void StartRecovery();
        bool OpenUpgradeDialogWindow();
        void RescanDataAfterActivation();
    }
}
