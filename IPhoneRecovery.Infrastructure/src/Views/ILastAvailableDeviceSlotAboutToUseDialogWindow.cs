/*
 * Has the same shape as the all-slots-used dialog: a void ShowDialog and Hide.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface ILastAvailableDeviceSlotAboutToUseDialogWindow
    {
        void ShowDialog();
        void Hide();
    }
}
