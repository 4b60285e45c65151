/*
 * Switches between device recovery and backup recovery with two activation calls, and a settable
 * flag records which one is selected.
 */
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IRecoveryFromButtonsPanelControlView
    {
        IRecoveryFromButtonsPanelControlViewModel Model { get; set; }
        void ActivateRecoveryFromDevice();
        void ActivateRecoveryFromBackup();
        bool IsRecoveryFromDeviceSelected { get; set; }
    }
}
