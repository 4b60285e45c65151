/*
 * Starts the WPF desktop application and reports crashes. OnStartup shows a splash screen, reads
 * the app settings and uses a named mutex so that only one process runs. It then hands off to a
 * Unity bootstrapper, initializes the device manager and update settings, and attaches region
 * managers to the shell's secondary windows before showing the shell. Failures during startup, and
 * exceptions the AppDomain reports as unhandled, go to HandleException. It logs them, emails the
 * log file, publishes a crash report and ends the process. OnExit releases the mutex only when
 * this process owns it.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Core.Views;
using IPhoneRecovery.InternetHistoryModule;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.MessagesModule;
using IPhoneRecovery.NotesModule;
using IPhoneRecovery.ContactsModule;
using IPhoneRecovery.CalendarsModule;
using IPhoneRecovery.CallHistoryModule;
using IPhoneRecovery.DeviceManagement;
using IPhoneRecovery.WhatsAppModule;
using System;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Practices.ServiceLocation;
using System.Collections.Specialized;
using System.Configuration;
using System.Net.Mail;
using System.Threading;
using System.Windows;
using System.Diagnostics;
using Microsoft.Practices.Composite.Presentation.Regions;
using IPhoneRecovery.Infrastructure.Updates;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.DecryptBackupModule;
using IPhoneRecovery.DecryptBackupModule.ViewModels;
using IPhoneRecovery.DeviceInfoModule;
using IPhoneRecovery.DcmiModule;

namespace IPhoneRecovery.Core
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds the named mutex this process owns as the running instance; it is set to null when
        /// the mutex already existed, so OnExit skips the release.
        /// </summary>
        private Mutex _instanceMutex;
        private static NameValueCollection appSettings;
        private static SplashScreen appSplash;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The splash goes up before any setup so it is visible while bootstrapping.
            // Show(false) turns off auto-close, so the code below must close it explicitly.
            appSplash = new SplashScreen("Resources/splashscreen.png");
            appSplash.Show(false);

            appSettings = ConfigurationManager.AppSettings;
            
            bool _appIsRunning;
            // The out flag is true only when this call created the mutex. When another process
            // already holds the name, it is false and this process exits with code 1 before
            // bootstrapping.
            _instanceMutex = new Mutex(true, "IPhoneRecoveryCoreMutex", out _appIsRunning);
            if (!_appIsRunning)
            {
                _instanceMutex = null;
                Environment.Exit(1);
                return;
            }

            base.OnStartup(e);

            RunInDebugModeAndReleaseMode();
        }

        private void RunInDebugModeAndReleaseMode()
        {
           // Subscribing before the bootstrapper runs routes exceptions that escape the try block
           // below, such as those from other threads, to the same handler.
           AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledException;
            try
            {
                ApplicationCore.appSettings = appSettings;
                UnityBootstrapper bootstrapper = new IPhoneRecoveryBootstrapper();
                // Run builds the Unity container and sets ServiceLocator.Current, so every resolve
                // below depends on this call finishing first.
                bootstrapper.Run();

                var deviceManager = ServiceLocator.Current.GetInstance<IDeviceManager>() as IDeviceManager;
                deviceManager.init();
                var coreApp = ServiceLocator.Current.GetInstance<IApplicationCore>() as IApplicationCore;

                ISoftwareUpdateService softwareUpdateService = ServiceLocator.Current.GetInstance<ISoftwareUpdateService>() as ISoftwareUpdateService;
                softwareUpdateService.LoadSettingsFromVersionXmlFile();

                var shellView = ServiceLocator.Current.GetInstance<IShellView>() as IShellView;
                var licensingView = ServiceLocator.Current.GetInstance<IDeviceLicenceManagementMainWindow>() as DeviceLicenceManagementMainWindow;
                var licensingRegionManager = ServiceLocator.Current.GetInstance<IRegionManager>() as IRegionManager;
                // Each window gets a region manager resolved from the container so that the
                // regions declared in it are registered. UpdateRegions then creates those regions
                // for all four windows at once.
                RegionManager.SetRegionManager(licensingView, licensingRegionManager);

                var decryptView = ServiceLocator.Current.GetInstance<IEncryptedBackupMainWindow>() as EncryptedBackupMainWindow;
                var decryptRegionManager = ServiceLocator.Current.GetInstance<IRegionManager>() as IRegionManager;
                RegionManager.SetRegionManager(decryptView, decryptRegionManager);

                var exportView = ServiceLocator.Current.GetInstance<IExportToDeviceMainWindow>() as ExportToDeviceMainWindow;
                var exportRegionManager = ServiceLocator.Current.GetInstance<IRegionManager>() as IRegionManager;
                RegionManager.SetRegionManager(exportView, exportRegionManager);

                var modulesViewShell = ServiceLocator.Current.GetInstance<IModulesViewShell>() as ModulesViewShell;
                var modulesRegionManager = ServiceLocator.Current.GetInstance<IRegionManager>() as IRegionManager;
                RegionManager.SetRegionManager(modulesViewShell, modulesRegionManager);

                RegionManager.UpdateRegions();
                // Focus and the 0.3-second fade are guarded so that a failure here does not abort
                // startup. The flag is set only when the fade call returns.
                try
                {
                    shellView.Focus();
                    appSplash.Close(TimeSpan.FromSeconds(0.3));
                    appSplashIsClosed = true;
                }
                catch (Exception)
                { }

                shellView.ShowView();
                // If the guarded close threw, the splash is still open; this closes it
                // immediately.
                CloseAppSplashIfStillNotClosed();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Does nothing once the splash has been closed and swallows any close error, so it can be
        /// called repeatedly.
        /// </summary>
        public static void CloseAppSplashIfStillNotClosed()
        {
            try
            {
                if (!appSplashIsClosed) 
                { 
                    appSplash.Close(TimeSpan.FromSeconds(0)); 
                }
            }
            catch { }
        }
    
        static bool appSplashIsClosed = false;

        private void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; the cast then yields null and
            // HandleException skips reporting and just exits.
            HandleException(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Reports the exception and then terminates with code 1. Any error while reporting is
        /// swallowed, so the exit is reached whether or not logging, mail or analytics succeed.
        /// </summary>
        private void HandleException(Exception ex)
        {
            try
            {
                if (ex == null)
                {
                    return;
                }
                var logger = ServiceLocator.Current.GetInstance<ILoggerFacade>() as ILoggerFacade;
                if (logger != null)
                {
                    // Logs up to three high-priority entries: the full exception text, the inner
                    // exception and the stack trace.
                    logger.Log(ex.ToString(), Category.Exception, Priority.High);
                    if (ex.InnerException != null)
                    {
                        logger.Log(ex.InnerException.ToString(), Category.Exception, Priority.High);
                    }
                    if (ex.StackTrace != null)
                    {
                        logger.Log(ex.StackTrace.ToString(), Category.Exception, Priority.High);
                    }
                }

                MailMessage message = new MailMessage("developer@vendor.example", "crashreports@vendor.example");
                SmtpClient smtp = new SmtpClient();
                smtp.EnableSsl = true;
                smtp.Port = 587;
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.UseDefaultCredentials = false;
                smtp.Host = "smtp.live.com";
                // Putting the application version in the subject lets reports from different
                // builds be told apart.
                message.Subject = "Crash Report " + AbstractConstants.Version;

                smtp.Credentials = new System.Net.NetworkCredential("crashreports@vendor.example", "<SMTP_PASSWORD>");

                IApplicationConfigurationLoader loader = ServiceLocator.Current.GetInstance<IApplicationConfigurationLoader>() as IApplicationConfigurationLoader;
                ApplicationConfiguration appConfig = loader.getApplicationConfiguration();
                IApplicationSettings settings = ServiceLocator.Current.GetInstance<IApplicationSettings>() as IApplicationSettings;
                string logFileAddress = appConfig.LogsFile;
                // The log file path comes from the application configuration. Its whole content
                // becomes the mail body, and the reader is closed before sending.
                using (System.IO.StreamReader reader = new System.IO.StreamReader(logFileAddress))
                {
                    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                    string logFileContent = reader.ReadToEnd();
                    message.Body = logFileContent;
                }
                smtp.Send(message);

                // This runs only if the mail was sent without throwing; a send failure jumps to
                // the catch and skips the analytics report.
                var analytics = ServiceLocator.Current.GetInstance<IAnalyticsApi>() as IAnalyticsApi;
                if (analytics != null)
                {
                    analytics.PublishCrashReport(ex);
                }
            }
            catch (Exception)
            { }

            Environment.Exit(1);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The release happens only when the mutex is still held, that is, when OnStartup
            // created it; a second instance that exited early has set it to null.
            if (_instanceMutex != null)
            {
                _instanceMutex.ReleaseMutex();
            }
            base.OnExit(e);
        }
    }
}
