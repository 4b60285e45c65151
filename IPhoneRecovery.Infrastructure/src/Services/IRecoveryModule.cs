using System.CodeDom;
using System.ComponentModel;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;

namespace IPhoneRecovery.Infrastructure.Services
{
    /// <summary>
    /// Recovery module interface. Have to be implemented by all modules that are loaded inside of MainRegion
    /// during application initialization. Modules contain the main logic for the recovery. They are accessible
    /// from the left vertical menu bar.
    /// </summary>
    public interface IRecoveryModule
    {
        /// <summary>
        /// Device and worker are both passed by ref so the callee may replace them. The worker is
        /// there so the module can report progress.
        /// </summary>
        void RecoverFromDevice(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm);
        void RecoverFromIOSBackup(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm);
        /// <summary>
        /// The returned string determines where the module is placed in the menu order.
        /// </summary>
        string ModuleOrderIndex();
        RecoveryGroup RecoveryGroup();
        /// <summary>
        /// When recovery is initiated ViewModel of the modules should be cleared so that when result
        /// is shown there is no doubling of the data
        /// </summary>
        void ClearViewModel();
        /// <summary>
        /// Names the files the module reads from the device or backup.
        /// </summary>
        string[] SourceFilesName(ref IDeviceInfo device);
    }
}
