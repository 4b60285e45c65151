/*
 * Button view for the messages module, linked both ways to its view model.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.MessagesModule.MessagesButton
{
    public interface IMessagesButtonView : IButtonView
    {
        IMessagesButtonViewModel Model { get; set; }
    }
}
