/*
 * Has the same shape as the troubleshooting dialog: a nullable bool ShowDialog and Hide.
 */
using System;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IDiscountDialogWindow
    {
        Nullable<bool> ShowDialog();
        void Hide();
    }
}
