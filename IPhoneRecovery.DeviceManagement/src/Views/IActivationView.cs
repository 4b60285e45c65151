/*
 * Marker interface for the activation page; it declares no members.
 */
namespace IPhoneRecovery.DeviceManagement.Views
{
    public interface IActivationView
    {
    }
}
