/*
 * Shows device details and can show or hide a not-enough-free-space message, which takes the
 * bytes-required text and a drive letter.
 */
using IPhoneRecovery.Models;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IDeviceConnectedControlView
    {
        void RefreshDeviceInfo(IDeviceInfo deviceInfo);
        void ShowNotEnoughFreeSpaceTextBox(string bytesRequiredMessage, string driveLetter);
        void HideNotEnoughFreeSpaceTextBox();
    }
}
