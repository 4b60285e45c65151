/*
 * A chat row from the messages database with the handles joined to it, which can be compared
 * against other recovered chats.
 */
using System.Collections.Generic;

namespace IPhoneRecovery.Models.Messages
{
    /// <summary>
    /// A row of the chat table together with the handles joined to it.
    /// </summary>
    public class MessageChat : IRecoveryObject
    {
        public MessageChat()
        {
            // Handles has a private setter, so this list is the only one there is; callers add to
            // it and cannot replace it.
            Handles = new List<MessageHandle>();
        }

        public long RowId { get; set; }

        public bool Recovered { get; set; }

        public string Guid { get; set; }

        public string ChatIdentifier { get; set; }

        public string AccountId { get; set; }

        public string AccountLogin { get; set; }

        public string ServiceName { get; set; }

        public List<MessageHandle> Handles { get; private set; }

        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var chat = (MessageChat)recoveryObject;

            // Only Guid, ChatIdentifier and AccountId count, compared ordinally. A null argument
            // throws NullReferenceException, and an argument of another type throws
            // InvalidCastException.
            return string.CompareOrdinal(chat.Guid, Guid) == 0 &&
                   string.CompareOrdinal(chat.ChatIdentifier, ChatIdentifier) == 0 &&
                   string.CompareOrdinal(chat.AccountId, AccountId) == 0;
        }
    }
}
