/*
 * Empty view interface; it declares no members of its own.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IBlankScreenControlView
    {
    }
}
