namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Token the phone app enters to connect to this export.
    /// </summary>
    public class ConnectionTokenDTO
    {
        public string Token { get; set; }
    }
}
