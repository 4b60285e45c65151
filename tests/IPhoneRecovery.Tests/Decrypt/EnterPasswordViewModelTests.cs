/*
 * Drives EnterPasswordViewModel with DispatchProxy fakes for its window, the connected-device
 * provider and the global service locator, then reads back the calls each fake recorded. A wrong
 * or empty password must leave the dialog shown and the provider untouched. The right password
 * must set the provider's two flags in order, hide the window, and leave the shared key bag
 * unlocked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using IPhoneRecovery.DecryptBackupModule.ViewModels;
using IPhoneRecovery.Decryptor;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models.ITunesBackups;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace IPhoneRecovery.Tests.Decrypt
{
    /// <summary>
    /// Tests in the same xUnit collection run one after another. This matters because
    /// SetLocatorProvider replaces a process-wide locator.
    /// </summary>
    [Collection("ServiceLocator")]
    public class EnterPasswordViewModelTests
    {
        // Records calls; a getter answers what Values holds under its property or method name.
        public class Fake : DispatchProxy
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public readonly List<string> Calls = new List<string>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // A call with exactly one argument logs as name=value:
                // set_IsEncryptedBackupAndCanceled(false) gives
                // set_IsEncryptedBackupAndCanceled=False. Calls with no arguments or several
                // arguments log the name alone, as with Hide.
                Calls.Add(targetMethod.Name + (args.Length == 1 ? "=" + args[0] : ""));
                // get_DeviceInfo looks up DeviceInfo. A method such as GetInstance is looked up by
                // its own name, so every GetInstance overload answers with the same object. Names
                // not in Values give null.
                return Values.TryGetValue(targetMethod.Name.Replace("get_", ""), out var value) ? value : null;
            }
        }

        [Fact]
        public void WrongPasswordKeepsTheDialogOpenAndTheRightOneLetsTheDeviceBackupGoOn()
        {
            var classKey = RandomNumberGenerator.GetBytes(32);
            var keyBag = new KeyBag();
            keyBag.ParseManifestPlistToInitializeKeyBag(new Hashtable { { "BackupKeyBag", KeyBagTests.BuildKeyBag(KeyBagTests.Password, classKey, false) } });
            // The view model is given the key bag only through this fake window's DeviceInfo.
            var window = DispatchProxy.Create<IEncryptedBackupMainWindow, Fake>();
            ((Fake)window).Values["DeviceInfo"] = new DeviceInfo { IOSBackup = new IOSBackup { KeyBag = keyBag } };
            ((Fake)window).Values["IsInitiatedFromConnectedIOSDevicesView"] = true;
            var provider = DispatchProxy.Create<IConnectedDeviceProvider, Fake>();
            var locator = DispatchProxy.Create<IServiceLocator, Fake>();
            ((Fake)locator).Values["GetInstance"] = provider;
            // Whatever type the view model asks the locator for, it gets the provider fake.
            ServiceLocator.SetLocatorProvider(() => locator);
            var viewModel = new EnterPasswordViewModel(window);

            Assert.False(viewModel.EnterPassword("wrong"));
            Assert.False(viewModel.EnterPassword(""));
            Assert.DoesNotContain("Hide", ((Fake)window).Calls);
            Assert.Empty(((Fake)provider).Calls);

            Assert.True(viewModel.EnterPassword(KeyBagTests.Password));
            // The backup worker's completion handler scans when the dialog was not canceled.
            Assert.Equal(new[] { "set_IsEncryptedBackupAndCanceled=False", "set_IsEncryptedBackupDialogWindowClosed=True" }, ((Fake)provider).Calls);
            Assert.Contains("Hide", ((Fake)window).Calls);
            // A file key wrapped with the class key can be unwrapped here only if the right
            // password unlocked this same key bag object inside the view model.
            Assert.NotNull(keyBag.FileDecriptionKey(KeyBagTests.ProtectionClass, KeyBagTests.FileRecordKey(classKey, new byte[32])));
        }
    }
}
