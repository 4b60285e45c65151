/*
 * Marker interface for the reactivation page; it declares no members.
 */
namespace IPhoneRecovery.DeviceManagement.Views
{
    public interface IReactivationView
    {
    }
}
