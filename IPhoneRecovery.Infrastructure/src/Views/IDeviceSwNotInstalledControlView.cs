/*
 * View interface with no members declared in it.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IDeviceSwNotInstalledControlView
    {
    }
}
