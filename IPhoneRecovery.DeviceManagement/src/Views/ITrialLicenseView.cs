/*
 * Trial licence page contract: lets callers hide the free-trial button.
 */
namespace IPhoneRecovery.DeviceManagement.Views
{
    public interface ITrialLicenseView
    {
        void HideFreeTrialButton();
    }
}
