/*
 * Links to its backup list view model and carries a settable IsActive flag.
 */
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IChooseIOSBackupControlView
    {
        IChooseIOSBackupControlViewModel Model { get; set; }
        bool IsActive { get; set; }
    }
}
