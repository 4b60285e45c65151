using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Calendar items written to calendar.json.
    /// </summary>
    public class CalendarsDTO
    {
        public List<CalendarDTO> CalendarItems { get; set; }
    }
}
