/*
 * Dialog contract offering hiding, modal display with a nullable result, and a callable OK-button
 * handler.
 */
using System.Windows;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IBackRecoverFromDeviceDialogWindow
    {
        void Hide();

        bool? ShowDialog();

        void OkButton_Click(object sender, RoutedEventArgs e);
    }
}
