using IPhoneRecovery.Models;
using System;
using System.Linq;
using System.IO;

namespace IPhoneRecovery.Infrastructure.ExportServer
{
    /// <summary>
    /// GetApiUserInfo is called first, and its result is passed to the other two methods.
    /// </summary>
    public interface IExportToServerService
    {
        /// <summary>
        /// Gets the server's user info for a device.
        /// </summary>
        /// <param name="deviceInfo">instance of DeviceInfo for which we will obtain the user info</param>
        /// <returns>user info of a corresponding user</returns>
        ApiUserInfo GetApiUserInfo(IDeviceInfo deviceInfo);
        /// <summary>
        /// Takes the ApiUserInfo returned by GetApiUserInfo.
        /// </summary>
        ConnectionTokenDTO GenerateConnectionToken(ApiUserInfo apiUserInfo);
        /// <summary>
        /// Sends a file to the export server.
        /// </summary>
        /// <param name="apiUserInfo">user info obtained using <see cref="GetApiUserInfo"/> function</param>
        /// <param name="file">FileInfo corresponding to the file that should be sent to the server</param>
        /// <param name="fileType">Type of file to be sent (extension) - could differ from the filename itself</param>
        void UploadFile(ApiUserInfo apiUserInfo, FileInfo file, string fileType);
    }
}
