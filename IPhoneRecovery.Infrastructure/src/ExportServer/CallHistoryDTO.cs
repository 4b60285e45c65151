/*
 * Plain export record of one call; every field, date and duration included, is held as text.
 */
namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// One exported call.
    /// </summary>
    public class CallHistoryDTO
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Date { get; set; }
        public string Type { get; set; }
        public string Duration { get; set; }
    }
}
