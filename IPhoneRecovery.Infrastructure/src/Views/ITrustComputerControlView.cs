/*
 * Empty view interface that declares no members of its own.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface ITrustComputerControlView
    {
    }
}
