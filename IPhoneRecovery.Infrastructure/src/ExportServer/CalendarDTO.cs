/*
 * Plain record of one calendar item for export; every field, dates included, is a string the
 * caller sets.
 */
namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// One exported calendar item.
    /// </summary>
    public class CalendarDTO
    {
        public string Title { get; set; }
        public string Note { get; set; }
        public string Location { get; set; }
        public string StartsDate { get; set; }
        public string EndsDate { get; set; }
    }
}
