using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// One exported conversation with its messages.
    /// </summary>
    public class ConversationDTO
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public List<MessageDTO> Messages { get; set; }
    }
}
