/*
 * Calendar row from the Calendar table; IsEqual matches two rows on store id and an ordinal title
 * comparison.
 */
namespace IPhoneRecovery.Models.Calendar
{
    /// <summary>
    /// A calendar row recovered from the Calendar table.
    /// </summary>
    public class Calendar : IRecoveryObject
    {
        public long RowId { get; set; }

        public bool Recovered { get; set; }

        public long StoreId { get; set; }

        public string Title { get; set; }

        public bool IsEqual( IRecoveryObject recoveryObject )
        {
            // Any other recovery object type throws InvalidCastException here.
            var calendar = (Calendar) recoveryObject;
            return calendar.StoreId == StoreId && string.CompareOrdinal( calendar.Title, Title ) == 0;
        }
    }
}
