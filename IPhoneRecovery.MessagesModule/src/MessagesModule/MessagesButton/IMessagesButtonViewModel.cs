/*
 * View model of the messages button, giving read-only access to its view.
 */
namespace IPhoneRecovery.MessagesModule.MessagesButton
{
    public interface IMessagesButtonViewModel
    {
        IMessagesButtonView View { get; }
    }
}
