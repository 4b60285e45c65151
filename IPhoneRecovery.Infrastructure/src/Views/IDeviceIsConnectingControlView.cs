/*
 * Interface for this view that declares no members at all.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IDeviceIsConnectingControlView
    {
    }
}
