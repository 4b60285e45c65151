namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// Export server end points and the client credentials sent with basic authentication. The
    /// export server is not part of this build: the end points point at the local machine.
    /// </summary>
    public static class ExportServerAPIConstants
    {
        public const string ServerAPIUrl = "https://localhost/api/";
        public const string LoginPOST = ServerAPIUrl + "login";
        public const string CreateUserPOST = ServerAPIUrl + "users";
        public const string GenerateConnectionTokenPOST = ServerAPIUrl + "connectiontoken";
        public const string TestUploadFilePOST = ServerAPIUrl + "upload";
        public const string ServerAPIClientId = "";
        public const string ServerAPISecret = "";
    }
}
