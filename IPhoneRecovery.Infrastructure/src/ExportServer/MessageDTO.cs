/*
 * A serializable record for one exported message, holding its text, date and type as strings.
 */
namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// One exported message.
    /// </summary>
    public class MessageDTO
    {
        public string Text { get; set; }
        public string Date { get; set; }
        public string Type { get; set; }
    }
}
