/*
 * Member-less view interface that declares no methods or properties.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IFirstExportToDeviceView
    {
    }
}
