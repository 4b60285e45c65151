/*
 * Member-less interface that gives this view a type of its own.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IConnectDeviceExportToDeviceControlView
    {
    }
}
