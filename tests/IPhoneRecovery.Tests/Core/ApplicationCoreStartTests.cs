/*
 * Runs the program's start-up twice against a throwaway application-data folder and checks what it
 * leaves behind. The class constructor points XDG_CONFIG_HOME at a fresh temp folder, and Dispose
 * restores it. Start puts the logger, the settings and the analytics API into a Unity container
 * behind the global ServiceLocator, sets the static App.config collection, builds an
 * ApplicationCore, and returns the settings together with the loader's configuration. The
 * environment variable, the locator and the static collection are all process-wide, so these tests
 * must run one at a time.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Core;
using IPhoneRecovery.Infrastructure.Logger;
using IPhoneRecovery.Infrastructure.Services;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Xunit;

namespace IPhoneRecovery.Tests.Core
{
    /// <summary>
    /// ApplicationCore.Start as App runs it: App.config keys, the configuration the loader names,
    /// then the folders and files the program creates under the user's application data.
    /// </summary>
    [CollectionDefinition("ApplicationData", DisableParallelization = true)]
    public class ApplicationDataCollection
    {
    }

    [Collection("ApplicationData")]
    public class ApplicationCoreStartTests : IDisposable
    {
        /// <summary>
        /// Each test gets a new folder, because xUnit builds a fresh instance of the class for
        /// every test method.
        /// </summary>
        private readonly string appData = Path.Combine(Path.GetTempPath(), "core-start-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is read in the field initializer, before the constructor overrides the variable. If
        /// the variable was unset it is null here, and Dispose then removes the variable again.
        /// </summary>
        private readonly string previousXdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public ApplicationCoreStartTests()
        {
            // SpecialFolder.ApplicationData follows XDG_CONFIG_HOME on Linux; no other test runs
            // meanwhile (the collection is not parallel).
            Directory.CreateDirectory(appData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousXdg);
            // A folder that cannot be removed is left behind rather than failing the test.
            try { Directory.Delete(appData, true); } catch (IOException) { }
        }

        private static (IApplicationSettings, ApplicationConfiguration) Start(NameValueCollection appConfig)
        {
            var settings = new IPhoneRecovery.ApplicationSettings.Common.ApplicationSettings();
            var loader = new ApplicationConfigurationLoader();
            ILoggerFacade logger = new Log4NetLogger();
            var container = new UnityContainer();
            container.RegisterInstance<ILoggerFacade>(logger);
            container.RegisterInstance<IApplicationSettings>(settings);
            // The analytics API is registered as a singleton of this container, and each Start
            // call builds a new container.
            container.RegisterType<IAnalyticsApi, MixPanelAnalyticsApi>(new ContainerControlledLifetimeManager());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));

            // The static keeps the last collection assigned to it, so each Start call replaces
            // whatever an earlier call left there.
            ApplicationCore.appSettings = appConfig;
            // The core object itself is dropped. Its effects are checked through the settings
            // object, the loader and the files on disk.
            new ApplicationCore(settings, loader, logger);
            // The configuration is read only after the constructor has run.
            return (settings, loader.getApplicationConfiguration());
        }

        [Fact]
        public void Start_CreatesTheFoldersAndEmptiesThemOnTheNextStart_KeepingTheInstallDate()
        {
            var appConfig = new NameValueCollection { { "appBuildType", "WithoutSync" }, { "appProductType", "SmartPhoneRecoveryPro" }, { "analyticsToken", "t" } };
            var (settings, config) = Start(appConfig);

            Assert.Equal(AppBuildType.WithoutSync, settings.AppBuildType);
            Assert.Equal("t", settings.AnalyticsToken);
            // The base folder lies under this test's temp folder, which shows that the
            // XDG_CONFIG_HOME redirection took effect.
            Assert.StartsWith(appData, config.BaseAppDataFolder);
            Assert.True(Directory.Exists(config.ExtractedBackupFolder));
            Assert.True(Directory.Exists(config.CustomBackupFolder));
            Assert.True(File.Exists(config.InstalledDateLicenseFile));
            Assert.True(File.Exists(config.LogsFile));
            DateTime? installed = settings.AppFirstUsageDate;
            Assert.NotNull(installed);

            // Leftovers of an earlier extraction or device backup do not survive a restart.
            File.WriteAllText(Path.Combine(config.ExtractedBackupFolder, "Manifest.db"), "x");
            // The nested folder holding a file checks that emptying also removes subfolders with
            // content.
            Directory.CreateDirectory(Path.Combine(config.CustomBackupFolder, "udid"));
            File.WriteAllText(Path.Combine(config.CustomBackupFolder, "udid", "Info.plist"), "x");

            // The second start builds a fresh settings object, so if the first-usage date below is
            // equal, it comes from what the first start stored and not from the object.
            var (settingsAgain, _) = Start(appConfig);

            Assert.Empty(Directory.GetFileSystemEntries(config.ExtractedBackupFolder));
            Assert.Empty(Directory.GetFileSystemEntries(config.CustomBackupFolder));
            Assert.Equal(installed, settingsAgain.AppFirstUsageDate);
        }

        [Fact]
        public void Start_FallsBackToClientAndTheDefaultProduct_WhenAppConfigIsUnknownOrMissing()
        {
            // Only an unknown build type is given; the product type and analytics token keys are
            // absent.
            var (settings, config) = Start(new NameValueCollection { { "appBuildType", "NoSuchBuild" } });

            Assert.Equal(AppBuildType.Client, settings.AppBuildType);
            Assert.Equal(AppProductType.SmartPhoneRecoveryPro, settings.AppProductType);
            Assert.True(Directory.Exists(config.CustomBackupFolder));
        }
    }
}
