namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// The user as the server returns it.
    /// </summary>
    public class UserResponseDTO
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }
    }
}
