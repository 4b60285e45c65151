/*
 * Marker interface for the trial activation code page; no members.
 */
namespace IPhoneRecovery.DeviceManagement.Views
{
    public interface ITrialActivationCodeView
    {
    }
}
