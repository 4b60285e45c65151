/*
 * Talks to the export server's JSON API for a device. It signs in to, or registers, an account
 * derived from the device serial number, stores the resulting user and OAuth2 token in the
 * IDeviceManager, requests connection tokens and uploads files as multipart form data.
 * GetApiUserInfo yields the ApiUserInfo whose access token GenerateConnectionToken and UploadFile
 * need. WebUtils.SendJsonRequest results are treated as either an ExceptionResponseDTO or a raw
 * JSON string to deserialize. Server errors come back as null, except in UploadFile, which
 * rethrows.
 */
using IPhoneRecovery.Models;
using IPhoneRecovery.Infrastructure.Services;
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using System.Diagnostics;
using System.IO;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    public class ExportToServerService : IExportToServerService
    {
        private IDeviceManager deviceManager;

        public ExportToServerService(IDeviceManager deviceManager)
        {
            this.deviceManager = deviceManager;
        }

        /// <summary>
        /// Returns a LoginResponseDTO when login succeeds, a UserRegistrationResponseDTO when the
        /// account had to be created, or null on any other error or an empty body, so callers must
        /// type-test the result.
        /// </summary>
        public object LoginAsExistingOrCreateNewUser(IDeviceInfo deviceInfo, string username)
        {
            // The serial number doubles as the password for both login and registration, so the
            // same device always reproduces the same credentials.
            String password = deviceInfo.SerialNumber;
           
            // Try to login as an existing user
            LoginRequestDTO loginRequest = new LoginRequestDTO { EmailAddress = username, Password = password };
            String loginPost = JsonConvert.SerializeObject(loginRequest);
            // The token argument is null because no user is signed in yet.
            object obj = WebUtils.SendJsonRequest(ExportServerAPIConstants.LoginPOST, loginPost, "POST", null);
            LoginResponseDTO loginResp = null;
            if (obj is ExceptionResponseDTO)
            {
                ExceptionResponseDTO exceptResp = (ExceptionResponseDTO)obj;
                // Only this one error code leads to registration; any other login error falls
                // through to the final null.
                if (exceptResp.ErrorCode.Equals("40102"))
                {
                    // User does not exist. Create a new one ...
                    UserRegistrationRequestDTO createReq = new UserRegistrationRequestDTO
                    {
                        User = new UserRequestDTO { EmailAddress = username },
                        Password = password
                    };

                    String createPost = JsonConvert.SerializeObject(createReq);
                    object objj = WebUtils.SendJsonRequest(ExportServerAPIConstants.CreateUserPOST, createPost, "POST", null);

                    if (objj is ExceptionResponseDTO)
                    {
                        // Error while trying to create user
                        return null;
                    }
                    else
                    {
                        // Normal response ...
                        UserRegistrationResponseDTO createResp = null;

                        // A non-error result is cast to string as the raw JSON body, and an empty
                        // body yields null.
                        if (!String.IsNullOrEmpty((String)objj))
                        {
                            createResp = JsonConvert.DeserializeObject<UserRegistrationResponseDTO>((String)objj);
                            return createResp;
                        }
                    }
                }
            }
            else
            {
                if (!String.IsNullOrEmpty((String)obj))
                {
                    loginResp = JsonConvert.DeserializeObject<LoginResponseDTO>((String)obj);
                    return loginResp;
                }
            }
            return null;

        }


        public ApiUserInfo GetApiUserInfo(IDeviceInfo deviceInfo)
        {
            // The account name is the serial number plus a fixed domain suffix, so each device
            // maps to one account.
            String userName = deviceInfo.SerialNumber + "@vendor.example";

            ApiUserInfo apiInfo = deviceManager.GetApiUserInfo(userName);

            if (apiInfo == null)
            {
                object obj = LoginAsExistingOrCreateNewUser(deviceInfo, userName);
                if (obj != null)
                {
                    // Successfully connected
                    if (obj is LoginResponseDTO)
                    {
                        LoginResponseDTO loginResponse = (LoginResponseDTO) obj;
                        deviceManager.AddApiUserAndToken(loginResponse.User, loginResponse.OAuth2AccessToken);   
                    }
                    else if(obj is UserRegistrationResponseDTO)
                    {
                        UserRegistrationResponseDTO createResponse = (UserRegistrationResponseDTO)obj;
                        deviceManager.AddApiUserAndToken(createResponse.User, createResponse.OAuth2AccessToken);   
                    }
                    // After the user and token are stored, the info is read back from the device
                    // manager so the return value matches the cached entry; a null sign-in result
                    // skips this and returns null.
                    apiInfo = deviceManager.GetApiUserInfo(userName);
                }
            }
           
            return apiInfo;
        }


        public ConnectionTokenDTO GenerateConnectionToken(ApiUserInfo apiUserInfo)
        {
            // Sends an empty POST body authorized by the stored access token; apiUserInfo and its
            // OAuth2AccessToken must be non-null.
            object obj = WebUtils.SendJsonRequest(ExportServerAPIConstants.GenerateConnectionTokenPOST, String.Empty, "POST", apiUserInfo.OAuth2AccessToken.AccessToken);

            if (obj is ExceptionResponseDTO)
            {
                return null;
            }
            else
            {
                // Normal response ...
                ConnectionTokenDTO tokenResp = null;

                if (!String.IsNullOrEmpty((String)obj))
                {
                    tokenResp = JsonConvert.DeserializeObject<ConnectionTokenDTO>((String)obj);
                    return tokenResp;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the whole file into memory and posts its name, extension and bytes to the test
        /// upload endpoint; every exception, including HTTP error statuses, is rethrown to the
        /// caller after logging.
        /// </summary>
        public void UploadFile(ApiUserInfo apiUserInfo, FileInfo file, String fileType)
        {
            try
            {
                FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
                Byte[] readByte = new Byte[fs.Length];
                fs.Read(readByte, 0, (Int32)readByte.Length);
                // The stream is closed before the upload, so the file is not held open during the
                // network call.
                fs.Close();

                Dictionary<String, object> formData = new Dictionary<String, object>();
                formData.Add("filename", file.Name);
                formData.Add("fileformat", file.Extension);
                // The file part is labelled application/json whatever the file's actual type.
                formData.Add("file", new FormUpload.FileParameter(readByte, file.Name, "application/json"));
                String uploadUri = ExportServerAPIConstants.TestUploadFilePOST;

                HttpWebResponse response = FormUpload.MultipartFormDataPost(uploadUri, "ER211 Smartphone Data Recovery PRO", formData, apiUserInfo.OAuth2AccessToken.AccessToken);

                //Process the result
                var reader = new StreamReader(response.GetResponseStream());
                var serverResponse = reader.ReadToEnd();

                response.Close();
                Debug.WriteLine("Remote Response: ", serverResponse);
            }
            catch (WebException webex)
            {
                // For HTTP error statuses, the server's error body is read and parsed as an
                // ExceptionResponseDTO, and the status code is printed before rethrowing.
                if (webex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse response = webex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        StreamReader reader = new StreamReader(webex.Response.GetResponseStream(), true); // detectEncoding: true
                        string line = reader.ReadToEnd();
                        ExceptionResponseDTO errorResp = JsonConvert.DeserializeObject<ExceptionResponseDTO>(line);
                        Debug.WriteLine(webex.ToString());
                        Console.WriteLine("HTTP Status Code: " + (int)response.StatusCode);
                    }
                }
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
