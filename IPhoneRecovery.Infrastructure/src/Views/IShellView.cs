/*
 * Covers the main window's show and focus, its version label, the scan report button, a visibility
 * check, a shutdown-from-dialog flag and an activate-or-upgrade call.
 */
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Infrastructure.Views
{    
    public interface IShellView 
    {
        IShellPresenter ViewModel { get; set; }
        void ShowView();
        void UpdateApplicationVersionLabel();
        bool CanBeShutdownFromDialogWindow { get; set; }
        void ShowScanReportButton();
        void HideScanReportButton();
        void ActivateOrUpgrade();
        bool Focus();
        bool IsMainWindowVisible();
    }
}
