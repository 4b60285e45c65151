/*
 * Declares only Search, which takes no query argument.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface ISearchTextBoxControlView
    {
        void Search();
    }
}
