/*
 * Holds an export-server user's id, email, guid, name and OAuth2 token. A public parameterless
 * constructor lets serializers create it.
 */
using System;
using Newtonsoft.Json;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    public class ApiUserInfo
    {
        public int Id { get; set; }
        public string EmailAddress { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public OAuth2AccessToken OAuth2AccessToken { get; set; }
        public ApiUserInfo() { }
    }
}
