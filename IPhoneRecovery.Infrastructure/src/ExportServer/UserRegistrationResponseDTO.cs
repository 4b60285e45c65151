namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Answer to a successful registration.
    /// </summary>
    public class UserRegistrationResponseDTO
    {
        public UserResponseDTO User { get; set; }
        public OAuth2AccessToken OAuth2AccessToken { get; set; }
    }
}
