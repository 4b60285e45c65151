using System.Collections.Generic;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Calls written to callhistory.json.
    /// </summary>
    public class CallHistoriesDTO
    {
        public List<CallHistoryDTO> CallHistory { get; set; }
    }
}
