/*
 * Exercises licensing against a Devices.sqlite database in a temporary folder. The configuration
 * loader is redirected to that folder before DeviceManager is built. The test class is its own
 * logger and collects only Exception messages, so a test can require none. One test drives the EDD
 * licence check through the process-wide ServiceLocator. Another drives
 * DeviceLicenseManagementService with a proxy that records the calls it makes on the
 * connected-device provider.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.DeviceManagement.Utils;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Xunit;

namespace IPhoneRecovery.Tests.Licence
{
    // ServiceLocator.Current is process-wide.
    [Collection("ServiceLocator")]
    public class LicenceTests : IDisposable, ILoggerFacade
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own database and
        /// device list.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("licence").FullName;
        readonly ApplicationConfigurationLoader config = new ApplicationConfigurationLoader();
        readonly ApplicationSettings.Common.ApplicationSettings settings = new ApplicationSettings.Common.ApplicationSettings();
        readonly List<string> errors = new List<string>();
        readonly DeviceManager deviceManager;

        /// <summary>
        /// Paths are redirected before DeviceManager is created and initialised, so neither touches
        /// the real application data folder.
        /// </summary>
        public LicenceTests()
        {
            config.getApplicationConfiguration().BaseAppDataFolder = folder;
            config.getApplicationConfiguration().LicenseSqliteDb = Path.Combine(folder, "Devices.sqlite");
            deviceManager = new DeviceManager(this, config, settings);
            deviceManager.init();
        }

        /// <summary>
        /// Only exceptions are kept; other log categories are ignored.
        /// </summary>
        void ILoggerFacade.Log(string message, Category category, Priority priority)
        {
            if (category == Category.Exception)
                errors.Add(message);
        }

        public void Dispose()
        {
            // Pooled connections may still hold Devices.sqlite open, which would block the delete.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The ID drives the name and serial, so "7" gives "iPhone 7" and "S7".
        /// </summary>
        static DeviceInfo Device(string id)
        {
            return new DeviceInfo { DeviceId = id, DeviceName = "iPhone " + id, SerialNumber = "S" + id };
        }

        [Fact]
        public void OnlyTheAssignedDeviceTakesASlot()
        {
            DeviceInfo first = Device("1"), second = Device("2");
            Assert.True(deviceManager.AddDevice(first));
            Assert.True(deviceManager.AddDevice(second));
            // Both devices are added, but only the first is assigned, so only it takes a slot.
            deviceManager.AssignDevice(first);

            Assert.Equal(1, deviceManager.RegisteredDeviceCount());
            // An assigned device yields a non-empty value, while an unassigned one yields null.
            Assert.False(string.IsNullOrEmpty(deviceManager.IsUniqueDeviceIdAssigned(first)));
            Assert.Null(deviceManager.IsUniqueDeviceIdAssigned(second));
            // GetDevices(true) lists only assigned devices, and GetDevices(false) lists all of
            // them.
            Assert.Equal("1", Assert.Single(deviceManager.GetDevices(true)).DeviceId);
            Assert.Equal(2, deviceManager.GetDevices(false).Count);
            using (var connection = new SQLiteConnection("data source=" + config.getApplicationConfiguration().LicenseSqliteDb))
            {
                connection.Open();
                var cmd = new SQLiteCommand("SELECT AssignDate FROM DeviceList WHERE UniqueDeviceID = @id", connection);
                // IDs are stored encrypted, so the query encrypts the ID with the same
                // deterministic cipher to find the row.
                cmd.Parameters.AddWithValue("@id", CryptorEngine.Encrypt("2", true));
                Assert.Equal("X8Y73fcPr6hs+1l5ruLiIQ==", cmd.ExecuteScalar());
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void EddCheckGivesNoLicenceWithoutStoredKeyOrReachableApi()
        {
            var container = new UnityContainer();
            container.RegisterInstance<IApplicationConfigurationLoader>(config);
            container.RegisterInstance<IApplicationSettings>(settings);
            // Points the process-wide locator at a container holding this test's configuration and
            // settings, which CheckLicense looks up.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));

            // No key file exists yet, so the check returns None.
            Assert.Equal(LicenseMode.None, EddActivationUtilsSR.CheckLicense());

            // A stored key is only a licence once the EDD web API confirms it; the API cannot be
            // reached here (offline: refused; online: the request fails and the caller refuses).
            File.WriteAllText(Path.Combine(folder, "EddLicense.cdm"), CryptorEngine.Encrypt("SmartPhone Recovery Pro for iOS – Enterprise (Windows)*0123456789abcdef0123456789abcdef", true));
            LicenseMode mode = LicenseMode.None;
            try
            {
                mode = EddActivationUtilsSR.CheckLicense();
            }
            catch (System.Net.WebException)
            {
            }
            Assert.Equal(LicenseMode.None, mode);
        }

        [Fact]
        public void RefusedLicenceStartsNoRecoveryForAnUnassignedDevice()
        {
            // DispatchProxy builds an IConnectedDeviceProvider whose every call is routed to
            // CallRecorder.Invoke, so the test can see which provider methods were called.
            var deviceProvider = DispatchProxy.Create<IConnectedDeviceProvider, CallRecorder>();
            var service = new DeviceLicenseManagementService(settings, new EventAggregator(), null, this, new UnityContainer(), null, null, null,
                deviceManager, null, null, null, null, null, null, null, deviceProvider);
            service.IsRecoveryFromDevice = true;
            IDeviceInfo device = Device("7");
            deviceManager.AddDevice(device);
            // No licence, with the slot count taken from the database so far (zero assigned).
            settings.LicenseMode = LicenseMode.None;
            settings.RegisteredDeviceCount = deviceManager.RegisteredDeviceCount();

            service.AllowFullDataRecoveryAndDisplayLicenseMessages(device);
            // An unassigned device under no licence must not start any device work.
            Assert.Empty(((CallRecorder)deviceProvider).Calls);

            // Once assigned, the same device is recovered (the region manager is absent here).
            deviceManager.AssignDevice(device);
            // Later steps may throw without the region manager, so exceptions are captured and
            // only the recorded calls are checked.
            Record.Exception(() => service.AllowFullDataRecoveryAndDisplayLicenseMessages(device));
            Assert.Equal("StartCreatingBackupForConnectedDevice", Assert.Single(((CallRecorder)deviceProvider).Calls));
        }

        public class CallRecorder : DispatchProxy
        {
            public readonly List<string> Calls = new List<string>();

            /// <summary>
            /// Records each method name and returns null for every call.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add(targetMethod.Name);
                return null;
            }
        }
    }
}
