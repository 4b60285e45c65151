/*
 * Declares a dialog whose ShowDialog returns a nullable bool, plus Hide.
 */
using System;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IConnectingDeviceTroubleshootingDialogWindow
    {
        Nullable<bool> ShowDialog();
        void Hide();

    }
}
