/*
 * Interface for this view, declaring no members at all.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface ITrustComputerExportToDeviceControlView
    {
    }
}
