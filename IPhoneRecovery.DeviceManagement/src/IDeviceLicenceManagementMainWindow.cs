/*
 * Contract for the licence management window: it is shown as a dialog, switches pages by state,
 * activates and reactivates codes, and reports licence mode changes through OnUpdateLicenseMode.
 * The event's delegate and the state enum are nested in DeviceLicenceManagementMainWindow.
 */
using System;
using IPhoneRecovery.ApplicationSettings.Licence;

namespace IPhoneRecovery.DeviceManagement
{
    public interface IDeviceLicenceManagementMainWindow
    {
        event DeviceLicenceManagementMainWindow.LicenseModeHandler OnUpdateLicenseMode;

        AppBuildType AppBuildType { get; set; }

        bool? ShowDialog();

        void Hide();

        void LoadMainPage();

        LicenseMode GetLicenseMode();

        void ShowPageAccordingToState(DeviceLicenceManagementMainWindow.GuiOperationState operationState);

        void UpdateLicenseMode(string activationCode, string activationCodeProvider);

        void DNA_Activate(String password, String email);

        void DNA_Reactivate(String password, String new_password);

        void DNA_SendPassword();
    }
}
