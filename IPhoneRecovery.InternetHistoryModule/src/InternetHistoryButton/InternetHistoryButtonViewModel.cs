/*
 * Pairs a button view with its view model: the constructor stores the view and then sets the
 * view's Model back to itself, linking them both ways.
 */
namespace IPhoneRecovery.InternetHistoryModule.InternetHistoryButton
{
    public class InternetHistoryButtonViewModel : IInternetHistoryButtonViewModel
    {
        public InternetHistoryButtonViewModel(IInternetHistoryButtonView view)
        {
            View = view;
            View.Model = this;
        }

        public IInternetHistoryButtonView View { get; set; }
    }
}
