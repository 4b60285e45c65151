namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// The user part of a registration request.
    /// </summary>
    public class UserRequestDTO
    {
        public string EmailAddress { get; set; }
    }
}
