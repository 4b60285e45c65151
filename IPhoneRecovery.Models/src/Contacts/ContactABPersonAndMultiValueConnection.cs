/*
 * Holds one recovered row linking a contact record id to a GUID, with the row id and recovered
 * flag that IRecoveryObject requires.
 */
using System;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.Contacts
{
    public class ContactABPersonAndMultiValueConnection : IRecoveryObject
    {
        public long RowId { get; set; }

        public bool Recovered { get; set; }

        public bool NotRecovered { get{ return !this.Recovered; } private set{} }

        #region Values

        public string Guid { get; set; }

        public long RecordId { get; set; }

        #endregion


        /// <summary>
        /// Two rows match when RecordId and Guid (ordinal) agree; RowId and Recovered are ignored,
        /// and a non-matching argument type makes the cast throw.
        /// </summary>
        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var entry=(ContactABPersonAndMultiValueConnection)recoveryObject;

            if( entry.RecordId != this.RecordId )
            {
                return false;
            }

            if( string.CompareOrdinal( entry.Guid, this.Guid ) != 0 )
            {
                return false;
            }

            return true;
        }

		
    }
}
