using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Conversations written to messages.json or whatsapp.json.
    /// </summary>
    public class MessagesDTO
    {
        public List<ConversationDTO> Conversations { get; set; }
    }
}
