/*
 * Turns SMS/iMessage conversations into the export shape. ToDTO maps one conversation and its
 * messages, and ConvertAll and ConvertAllChecked loop over a list and call it for each entry.
 * ConvertAllChecked skips unchecked entries. Every call builds new lists for the records it
 * returns.
 */
using IPhoneRecovery.Models.Messages;
using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Builds export records from SMS/iMessage conversations.
    /// </summary>
    public class MessagesDTOConverter
    {
        /// <summary>
        /// One conversation with all its messages; null text fields become empty strings.
        /// </summary>
        public static ConversationDTO ToDTO(ConversationContact conversationContact)
        {
            var conversationDTO = new ConversationDTO();
            conversationDTO.Name = conversationContact.Name ?? string.Empty;
            conversationDTO.Phone = conversationContact.Phone ?? string.Empty;
            conversationDTO.Messages = new List<MessageDTO>();
            foreach (Message message in conversationContact.Messages)
            {
                // Type is copied from ExportTypeValidated without a default, so unlike Text and
                // Date a null there stays null.
                conversationDTO.Messages.Add(new MessageDTO { Text = message.Text ?? string.Empty, Date = message.Date ?? string.Empty, Type = message.ExportTypeValidated });
            }

            return conversationDTO;
        }

        public static MessagesDTO ConvertAll(List<ConversationContact> conversationContacts)
        {
            var messagesDTO = new MessagesDTO();
            // The list is created before the loop, so an empty input gives an empty Conversations
            // list rather than null.
            messagesDTO.Conversations = new List<ConversationDTO>();
            foreach (ConversationContact conversationContact in conversationContacts)
            {
                messagesDTO.Conversations.Add(ToDTO(conversationContact));
            }

            return messagesDTO;
        }

        /// <summary>
        /// Keeps only checked conversations. An empty selection returns an empty list, not null.
        /// </summary>
        public static MessagesDTO ConvertAllChecked(List<ConversationContact> conversationContacts)
        {
            var messagesDTO = new MessagesDTO();
            messagesDTO.Conversations = new List<ConversationDTO>();
            foreach (ConversationContact conversationContact in conversationContacts)
            {
                // Input order is kept: with three conversations where only the second is checked,
                // one record comes back.
                if (conversationContact.IsChecked)
                {
                    messagesDTO.Conversations.Add(ToDTO(conversationContact));
                }
            }

            return messagesDTO;
        }
    }
}
