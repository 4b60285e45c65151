namespace IPhoneRecovery.Models.Messages
{
    /// <summary>
    /// The ROWID and guid of a chat row; Id is the handle taken from the guid after its last ';'.
    /// </summary>
    public class MessageChatGuidAndChatIdHandleConnection : IRecoveryObject
    {
        public long RowId { get; set; }

        public bool Recovered { get; set; }

        public string Guid { get; set; }

        public string Id { get; set; }

        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var connection = (MessageChatGuidAndChatIdHandleConnection)recoveryObject;

            return connection.RowId == RowId && string.CompareOrdinal(connection.Guid, Guid) == 0;
        }
    }
}
