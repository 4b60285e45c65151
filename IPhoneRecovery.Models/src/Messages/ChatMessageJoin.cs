namespace IPhoneRecovery.Models.Messages
{
    /// <summary>
    /// A row of chat_message_join: links a message to its chat.
    /// </summary>
    public class ChatMessageJoin : IRecoveryObject
    {
        public long RowId { get; set; }

        public bool Recovered { get; set; }

        public long ChatId { get; set; }

        public long MessageId { get; set; }

        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var chatMessageJoin = (ChatMessageJoin)recoveryObject;

            return chatMessageJoin.ChatId == ChatId && chatMessageJoin.MessageId == MessageId;
        }
    }
}
