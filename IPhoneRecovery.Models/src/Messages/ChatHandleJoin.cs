/*
 * Holds one recovered row joining a chat id to a handle id, with the row id and recovered flag
 * that IRecoveryObject requires.
 */
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.Messages
{
    public class ChatHandleJoin : IRecoveryObject
    {
        public long RowId { get; set; }

        public bool Recovered { get; set; }

        /// <summary>
        /// Always the negation of Recovered; the private setter discards any value.
        /// </summary>
        public bool NotRecovered { get{ return !this.Recovered; } private set{} }

        #region Values

        public long HandleId { get; set; }

        public long ChatId { get; set; }

        #endregion


        /// <summary>
        /// Equal only when RowId, ChatId and HandleId all match; Recovered is ignored, and a
        /// non-ChatHandleJoin argument makes the cast throw.
        /// </summary>
        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var chatHandleJoin=(ChatHandleJoin)recoveryObject;

            if( chatHandleJoin.RowId !=this.RowId )
            {
                return false;
            }

            if( chatHandleJoin.ChatId !=this.ChatId )
            {
                return false;
            }

            if( chatHandleJoin.HandleId !=this.HandleId )
            {
                return false;
            }
            
            return true;
        }

		
    }
}
