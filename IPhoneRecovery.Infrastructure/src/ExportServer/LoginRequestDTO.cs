namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Body of the login request.
    /// </summary>
    public class LoginRequestDTO
    {
        public string EmailAddress { get; set; }
        public string Password { get; set; }
    }
}
