/*
 * Links a messages button view to its view model by storing the view and setting the view's Model
 * back to this instance.
 */
namespace IPhoneRecovery.MessagesModule.MessagesButton
{
    public class MessagesButtonViewModel : IMessagesButtonViewModel
    {
        public MessagesButtonViewModel(IMessagesButtonView view)
        {
            View = view;
            View.Model = this;
        }

        public IMessagesButtonView View { get; set; }
    }
}
