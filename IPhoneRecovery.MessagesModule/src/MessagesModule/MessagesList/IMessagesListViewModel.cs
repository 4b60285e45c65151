/*
 * View model for the messages list: an observable collection of conversation contacts, the
 * selected one, trial message text and grid visibility, and its view.
 */
using System.Collections.ObjectModel;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.Messages;

namespace IPhoneRecovery.MessagesModule.MessagesList
{
    public interface IMessagesListViewModel : IListViewModel
    {
        IMessagesListView View { get; }

        string TrialMessageText { get; set; }

        bool TrialMessageGridVisibility { get; set; }

        ObservableCollection<ConversationContact> ConversationContacts { get; set; }

        ConversationContact SelectedConversationContact { get; set; }
    }
}
