namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Answer to a successful login.
    /// </summary>
    public class LoginResponseDTO
    {
        public UserResponseDTO User { get; set; }
        public OAuth2AccessToken OAuth2AccessToken { get; set; }
    }
}
