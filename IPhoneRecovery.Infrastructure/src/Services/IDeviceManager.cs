/*
 * Declares device registration and account storage: a check for an existing backup, a nullable
 * count of registered devices, assigning and adding devices, listing them with an assigned-only
 * filter, and storing and reading an API user with an OAuth2 token.
 */
using System.Collections.ObjectModel;
using IPhoneRecovery.Infrastructure.ExportServer;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;
using Microsoft.Practices.Composite.Presentation.Regions;

namespace IPhoneRecovery.Infrastructure.Services
{
    public interface IDeviceManager
    {
        bool IsDeviceBackupExists(IDeviceInfo device);

        int? RegisteredDeviceCount();

        void AssignDevice(IDeviceInfo device);

        bool AddDevice(IDeviceInfo device);

        ObservableCollection<IDeviceInfo> GetDevices(bool assignedOnly);

        string IsUniqueDeviceIdAssigned(IDeviceInfo deviceInfo);

        bool AddApiUserAndToken(UserResponseDTO user, OAuth2AccessToken oAuth2AccessToken);

        ApiUserInfo GetApiUserInfo(string emailAddress);

        void init();
    }
}
