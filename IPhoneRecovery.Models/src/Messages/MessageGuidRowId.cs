/*
 * The row id and guid of a message row; IsEqual needs both to match, and the guid is compared
 * ordinally.
 */
namespace IPhoneRecovery.Models.Messages
{
    /// <summary>
    /// The ROWID and guid of a message row.
    /// </summary>
    public class MessageGuidRowId : IRecoveryObject
    {
        public long RowId { get; set; }

        public bool Recovered { get; set; }

        public string Guid { get; set; }

        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var messageGuidRowId = (MessageGuidRowId)recoveryObject;

            // A null argument throws NullReferenceException; an argument of another type throws
            // InvalidCastException.
            return messageGuidRowId.RowId == RowId && string.CompareOrdinal(messageGuidRowId.Guid, Guid) == 0;
        }
    }
}
