/*
 * Empty interface for this view, without any members of its own.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IDeviceSwNotInstalledExportToDeviceControlView
    {
    }
}
