/*
 * Interface for this view, with no members of its own.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IConnectDeviceControlView
    {
    }
}
