namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Access token issued by the export server; stored encrypted by DeviceManager.
    /// </summary>
    public class OAuth2AccessToken
    {
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        public string RefreshToken { get; set; }
        public string ExpiresIn { get; set; }
        public string Scope { get; set; }
    }
}
