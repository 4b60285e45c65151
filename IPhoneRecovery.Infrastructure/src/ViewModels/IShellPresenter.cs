/*
 * Holds the shell view, the header text for the selected device or backup, and a call that
 * refreshes the licence header.
 */
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IShellPresenter
    {
        void RefreshLicenceInformationHeaderTitleText();
        IShellView View { get; set; }
        string SelectedDeviceOrBackupNameHeaderTitleText { get; set; }
    }
}
