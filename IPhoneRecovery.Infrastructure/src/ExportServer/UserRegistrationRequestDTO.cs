namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Body of the create-user request.
    /// </summary>
    public class UserRegistrationRequestDTO
    {
        public UserRequestDTO User { get; set; }
        public string Password { get; set; }
    }
}
