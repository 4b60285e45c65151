using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Xml.Linq;
using IPhoneRecovery.ApplicationSettings.Common;
using Microsoft.Practices.Composite.Logging;

namespace IPhoneRecovery.Infrastructure.Updates
{
    /// <summary>
    /// Compares the running version with the version named in the update XML file (the
    /// AutoUpdater file at the configured UpdateUrl: an item element with a version element). Only
    /// a local file is read; the update server is not contacted.
    /// </summary>
    public class SoftwareUpdateService : ISoftwareUpdateService
    {
        private readonly IApplicationSettings applicationSettings;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        private readonly ILoggerFacade logger;

        public SoftwareUpdateService(IApplicationSettings applicationSettings, IApplicationConfigurationLoader applicationConfigurationLoader, ILoggerFacade logger)
        {
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.logger = logger;
        }

        public string LatestVersionFoundOnServer { get; set; }

        public Version GetCurrentVersion()
        {
            return applicationSettings.Version ?? (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
        }

        /// <summary>
        /// True only when a version was read and it is newer than the running one.
        /// </summary>
        public bool AreUpdatesAvailable()
        {
            Version latestVersion;
            return Version.TryParse(LatestVersionFoundOnServer, out latestVersion) && latestVersion > GetCurrentVersion();
        }

        public void LoadSettingsFromVersionXmlFile()
        {
            string updateUrl = applicationConfigurationLoader.getApplicationConfiguration().UpdateUrl;
            Uri uri;
            if (string.IsNullOrEmpty(updateUrl) || !Uri.TryCreate(updateUrl, UriKind.RelativeOrAbsolute, out uri)
                || (uri.IsAbsoluteUri && !uri.IsFile))
            {
                logger.Log("Version XML file is not a local file, update server not contacted: " + updateUrl, Category.Info, Priority.Low);
                return;
            }

            string path = uri.IsAbsoluteUri ? uri.LocalPath : updateUrl;
            try
            {
                if (File.Exists(path))
                {
                    XElement version = XDocument.Load(path).Descendants("version").FirstOrDefault();
                    if (version != null)
                        LatestVersionFoundOnServer = version.Value.Trim();
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.Low);
            }
        }

        public static class InternetHelper
        {
            /// <summary>
            /// True when a network connection other than loopback or tunnel is up.
            /// </summary>
            public static bool IsInternetAvailable()
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
        }
    }
}
