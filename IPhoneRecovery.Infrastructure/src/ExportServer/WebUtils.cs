/*
 * Sends JSON to an HTTP server and returns either the raw response text or a parsed error object.
 * The static constructor runs before any member is first used. It replaces the process-wide TLS
 * certificate callback on ServicePointManager, which affects every HttpWebRequest in the
 * AppDomain. SendJsonRequest picks Basic or Bearer authorization, writes the body, then reads the
 * reply. It returns a string on success, an ExceptionResponseDTO on an HTTP error status, and null
 * on other web failures, so callers must check the returned type.
 */
using System;
using System.Text;
using System.Net.Security;
using System.IO;
using Newtonsoft.Json;
using System.Net;
using IPhoneRecovery.Infrastructure.ExportServer;
using IPhoneRecovery.Infrastructure.Logger;
using System.Security.Cryptography.X509Certificates;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    public static class WebUtils
    {
        static WebUtils()
        {
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateValidationCallBack);
        }

        /// <summary>
        /// Send json to server
        /// </summary>
        /// <param name="url">Server url</param>
        /// <param name="json">DTO container object json serialization</param>
        /// <param name="method">http method (POST / PUT / GET)</param>
        public static object SendJsonRequest(string url, string json, string method, string accessToken)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = method;

            // A null or empty token falls back to Basic authentication with the fixed client id
            // and secret, as used before a token exists.
            if (string.IsNullOrEmpty(accessToken))
            {
                // Set basic authentication header
                SetBasicAuthHeader(httpWebRequest, ExportServerAPIConstants.ServerAPIClientId, ExportServerAPIConstants.ServerAPISecret);
            }
            else
            {
                SetBearerAuthHeader(httpWebRequest, accessToken);
            }

            try
            {
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();

                    // GetResponse throws WebException for non-success status codes, so a
                    // successful return here means a 2xx reply, whose body is returned unchanged
                    // as a string.
                    var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        var result = streamReader.ReadToEnd();
                        return result;
                    }
                }
            }
            catch (WebException webex)
            {
                // Only protocol errors carry a server response. Timeouts, connection and
                // name-resolution failures skip this branch and end in the null return. Exceptions
                // other than WebException are not caught and propagate to the caller.
                if (webex.Status == WebExceptionStatus.ProtocolError)
                {
                    var response = webex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        var reader = new StreamReader(webex.Response.GetResponseStream(), true);
                        var resultResponse = reader.ReadToEnd();
                        // The error body is expected to be JSON matching ExceptionResponseDTO. A
                        // body that cannot be parsed makes JsonConvert throw out of this catch
                        // block.
                        var exceptionResponse = JsonConvert.DeserializeObject<ExceptionResponseDTO>(resultResponse);
                        System.Diagnostics.Debug.WriteLine(webex.ToString());
                        Console.WriteLine("HTTP Status Code: " + (int)response.StatusCode);
                        return exceptionResponse;
                    }

                }

            }
            // Reached only when a WebException is not a protocol error or its response is not an
            // HttpWebResponse.
            return null;
        }


        /// <summary>
        /// Set basic authentication header with the base 64 encoded "userName:userPassword" pair.
        /// </summary>
        /// <param name="userName">User name</param>
        /// <param name="userPassword">User password</param>
        public static void SetBasicAuthHeader(WebRequest request, String userName, String userPassword)
        {
            // For example, user "a" and password "b" give "a:b", which encodes to "YTpi" and
            // produces the header "Basic YTpi".
            string authInfo = userName + ":" + userPassword;
            // Encoding.Default uses the machine's code page, so the bytes for non-ASCII characters
            // depend on the system's settings.
            authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + authInfo;
        }


        /// <summary>
        /// Set Bearer authentication header ("Authorization: Bearer &lt;access token&gt;").
        /// </summary>
        /// <param name="accessToken">access token</param>
        public static void SetBearerAuthHeader(WebRequest request, String accessToken)
        {

            // The indexer replaces any Authorization value already set on the request.
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
        }

        /// <summary>
        /// A certificate is accepted only when .NET reported no name, chain or availability errors
        /// for it.
        /// </summary>
        private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Only a valid, signed certificate is accepted.
            return sslPolicyErrors == SslPolicyErrors.None;
        }


    }
}
