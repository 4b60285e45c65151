/*
 * Holds one multi-value row of a contact record and implements the recovery-object contract so
 * that two rows can be compared field by field.
 */
using System;

namespace IPhoneRecovery.Models.Contacts
{
    public class ContactABMultiValue : IRecoveryObject
    {
        public long RowId { get; set; }
        public bool Recovered { get; set; }
        /// <summary>
        /// Always derived from Recovered; the setter discards any value assigned to it.
        /// </summary>
        public bool NotRecovered { get { return !Recovered; } private set { } }

        public long RecordId { get; set; }
        public long Property { get; set; }
        public long Identifier { get; set; }
        public long Label { get; set; }
        public string Value { get; set; }
        public string Guid { get; set; }

        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            // Precondition: the argument must be a ContactABMultiValue, otherwise this direct cast
            // throws InvalidCastException.
            ContactABMultiValue cABMV = (ContactABMultiValue) recoveryObject;

            if (cABMV.RecordId != RecordId)
                return false;

            if (cABMV.Property != Property)
                return false;

            if (cABMV.Identifier != Identifier)
                return false;

            if (cABMV.Label != Label)
                return false;

            // Ordinal comparison is case-sensitive; two null values compare as equal, and null
            // against any string does not. RowId and Recovered are never compared.
            if (String.CompareOrdinal(cABMV.Value, Value) != 0)
                return false;

            if (String.CompareOrdinal(cABMV.Guid, Guid) != 0)
                return false;

            return true;
        }        
    }
}
