/*
 * Empty interface for this view; it declares no members.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IDashboardButtonView
    {
    }
}
