/*
 * Its ShowDialog returns no result, unlike the troubleshooting and discount dialogs.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IAllDeviceSlotsUsedDialogWindow
    {
        void ShowDialog();
        void Hide();
    }
}
