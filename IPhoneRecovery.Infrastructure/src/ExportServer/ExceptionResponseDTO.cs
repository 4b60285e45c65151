namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Error body the server returns with a failing status; ErrorCode 40102 means an unknown user.
    /// </summary>
    public class ExceptionResponseDTO
    {
        public string ErrorCode { get; set; }
    }
}
