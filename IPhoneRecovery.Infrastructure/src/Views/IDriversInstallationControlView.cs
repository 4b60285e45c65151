/*
 * Interface for this view; it declares no members of its own.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IDriversInstallationControlView
    {
    }
}
