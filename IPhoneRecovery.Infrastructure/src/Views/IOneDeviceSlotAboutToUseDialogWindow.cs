/*
 * Has the same shape as the other slot dialogs: a void ShowDialog and Hide.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IOneDeviceSlotAboutToUseDialogWindow
    {
        void ShowDialog();
        void Hide();
    }
}
