using IPhoneRecovery.Models;
using IPhoneRecovery.Models.Messages;
using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Builds export records from WhatsApp conversations, in the same shape as the messages.
    /// </summary>
    public class WhatsappMessagesDTOConverter
    {
        /// <summary>
        /// One conversation with all its messages; null text fields become empty strings.
        /// </summary>
        public static ConversationDTO ToDTO(WhatsAppContact whatsAppContact)
        {
            var conversationDTO = new ConversationDTO();
            conversationDTO.Name = whatsAppContact.ZPartnerName ?? string.Empty;
            conversationDTO.Phone = whatsAppContact.Phone ?? string.Empty;
            conversationDTO.Messages = new List<MessageDTO>();
            foreach (WhatsAppMessage message in whatsAppContact.WhatsAppMessages)
            {
                conversationDTO.Messages.Add(new MessageDTO { Text = message.ZText ?? string.Empty, Date = message.Date ?? string.Empty, Type = message.Type });
            }

            return conversationDTO;
        }

        public static MessagesDTO ConvertAll(List<WhatsAppContact> whatsAppContacts)
        {
            var messagesDTO = new MessagesDTO();
            messagesDTO.Conversations = new List<ConversationDTO>();
            foreach (WhatsAppContact whatsAppContact in whatsAppContacts)
            {
                messagesDTO.Conversations.Add(ToDTO(whatsAppContact));
            }

            return messagesDTO;
        }

        /// <summary>
        /// Keeps only checked conversations. An empty selection returns an empty list, not null.
        /// </summary>
        public static MessagesDTO ConvertAllChecked(List<WhatsAppContact> whatsAppContacts)
        {
            var messagesDTO = new MessagesDTO();
            messagesDTO.Conversations = new List<ConversationDTO>();
            foreach (WhatsAppContact whatsAppContact in whatsAppContacts)
            {
                if (whatsAppContact.IsChecked)
                {
                    messagesDTO.Conversations.Add(ToDTO(whatsAppContact));
                }
            }

            return messagesDTO;
        }
    }
}
