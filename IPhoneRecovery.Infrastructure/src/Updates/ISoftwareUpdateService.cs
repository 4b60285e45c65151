/*
 * Declares update checks: the current Version, whether updates are available, the latest version
 * text from the server, and loading settings from the version file.
 */
using System;

namespace IPhoneRecovery.Infrastructure.Updates
{
    public interface ISoftwareUpdateService
    {
        Version GetCurrentVersion();
        bool AreUpdatesAvailable();
        string LatestVersionFoundOnServer { get; set; }
        void LoadSettingsFromVersionXmlFile();
    }
}
