/*
 * Sets up the application when the core service is built: the constructor runs Start, which reads
 * build and product type from the static appSettings, loads the configuration for them, sets up
 * the log file, ends running processes whose name is passed to GetProcessesByName, and then
 * prepares folders and analytics. Start needs appSettings to be assigned before any instance is
 * created, and it needs the injected logger to be a Log4NetLogger. The backup folders are created
 * if absent and emptied if present on every start. The class also tracks the active list view and
 * view model for binding, and it can watch for new process starts and kill the matching ones.
 */
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.Logger;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.ServiceLocation;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Management;
using ZetaLongPaths;
using IPhoneRecovery.Infrastructure.Utils;
namespace IPhoneRecovery.Core
{
    public class ApplicationCore : BaseNotifyPropertyChanged, IApplicationCore
    {
        /// <summary>
        /// Public backing field for ActivatedListViewModel; writing it directly skips both the
        /// change notification and the panel refresh.
        /// </summary>
        public IListViewModel activatedListViewModel;
        public IListView activatedListView;

        #region Private Fields
        private ApplicationConfiguration applicationConfiguration;
        private ILoggerFacade logger;
        private IApplicationSettings applicationSettings;
        private IApplicationConfigurationLoader applicationConfigurationLoader;

        #endregion

        ManagementEventWatcher iTunesProcessWatcher;

        /// <summary>
        /// Static, so it must be assigned before the container builds ApplicationCore; Start reads
        /// it at that point.
        /// </summary>
        public static NameValueCollection appSettings { get; set; }
        public IBaseButton SelectedButton { get; set; }

        #region Public properties
        /// <summary>
        /// The setter also refreshes the loaded-data panel, which it resolves from the service
        /// locator on every assignment, so the locator must be configured before any view model is
        /// activated.
        /// </summary>
        public IListViewModel ActivatedListViewModel
        {
            get
            {
               
                
                return activatedListViewModel; 
            }
            set 
            { 
                activatedListViewModel = value;
                OnPropertyChanged("ActivatedListViewModel");
                ServiceLocator.Current.GetInstance<ILoadedDataPanelControlView>().RegreshToogle();
                
            }
        }
        public IListView ActivatedListView
        {
            get { return activatedListView; }
            set
            {
                activatedListView = value;
                OnPropertyChanged("ActivatedListView");
            }
        }      
        #endregion


        #region Constructor
        /// <summary>
        /// Start runs inside the constructor, so resolving this class loads the configuration, sets
        /// up logging and clears the folders as part of construction.
        /// </summary>
        public ApplicationCore(IApplicationSettings applicationSettings, IApplicationConfigurationLoader applicationConfigurationLoader, ILoggerFacade logger)
        {
            this.logger = logger;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;


            Start();
        }

        #endregion


        /// <summary>
        /// The numeric value of LicenseMode serves as the device limit unless the mode is
        /// Unlimited. For example, if the mode's value is 3, then counts 0 to 2 return true and a
        /// count of 3 returns false.
        /// </summary>
        public bool AllowAssingAnotherDevice()
        {
            
                if (applicationSettings.LicenseMode == LicenseMode.Unlimited || applicationSettings.RegisteredDeviceCount < (int)applicationSettings.LicenseMode)           
                    return true;
                
            
            return false;

        }

        public void Start()
        {

            // A missing key makes Get return null and Enum.Parse throw, as does a null appSettings
            // or an unknown name; each case falls back to Client.
            try
            {
                var appBuildType = appSettings.Get("appBuildType");
                applicationSettings.AppBuildType = (AppBuildType)System.Enum.Parse(typeof(AppBuildType), appBuildType);
            }
            catch (System.Exception)
            {
                applicationSettings.AppBuildType = AppBuildType.Client;
            }
            


            try
            {
                // Any failure here is swallowed, and AnalyticsToken keeps its previous value.
                var analyticsToken = appSettings.Get("analyticsToken");
                applicationSettings.AnalyticsToken = analyticsToken;
            }
            catch (System.Exception)
            {
            }


            try
            {
                var appProductType = appSettings.Get("appProductType");
                applicationSettings.AppProductType = (AppProductType)System.Enum.Parse(typeof(AppProductType), appProductType); ;
            }
            catch (System.Exception)
            {
                applicationSettings.AppProductType = AppProductType.SmartPhoneRecoveryPro;
            }


            // This is the version of the assembly that holds this code. A null result leaves the
            // existing Version unchanged.
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            if (version != null)
            {
                applicationSettings.Version = version;
            }

            

            // Load must run before getApplicationConfiguration, and it must be given the build
            // type, product type and version resolved above.
            applicationConfigurationLoader.Load(applicationSettings.AppProductType, applicationSettings.AppBuildType, applicationSettings.Version);

            applicationConfiguration = applicationConfigurationLoader.getApplicationConfiguration();

            ((Log4NetLogger)logger).Setup(applicationConfiguration.LogsFile);
            // The cast throws InvalidCastException if a logger other than Log4NetLogger is
            // injected. Setup comes before the first Log call so that messages go to the
            // configured LogsFile.
            logger.Log("Application was configured successfully ...", Category.Debug, Priority.Low);

            KillITunessProcess();
            // Runs last because it reads folder paths from applicationConfiguration, which is set
            // above.
            LoadApplicationStarted();
        }        

        /// <summary>
        /// Subscribes to a WMI trace that fires for every process start on the machine. Any
        /// matching process that is already running is killed first, because the watcher only sees
        /// processes that start after it is running.
        /// </summary>
        private void StartITunesWatcher() {

            KillITunessProcess();
            iTunesProcessWatcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_ProcessStartTrace"));
            iTunesProcessWatcher.EventArrived += iTunesProcessWatcher_EventArrived;
            iTunesProcessWatcher.Start();
        }

        /// <summary>
        /// Kills every process with that name. Any exception, such as a process that has already
        /// exited, stops the loop silently, so some processes can be left running.
        /// </summary>
        public void KillITunessProcess() {

            try {
                Process[] worker = Process.GetProcessesByName("iTunes");
                foreach (Process work in worker)
                {
                    work.Kill();
                }

            }
            catch (System.Exception)
            {
            }





        }

        private void iTunesProcessWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {

            

            // The handler runs on a WMI thread, not the UI thread. It compares the started
            // process's executable name as an exact, case-sensitive string.
            if (e.NewEvent.Properties["ProcessName"].Value.Equals("iTunes.exe"))
            {
                KillITunessProcess();
            }
        }

        /// <summary>
        /// Does nothing if the watcher was never started. The field is not reset after Dispose, and
        /// any exception is logged rather than thrown.
        /// </summary>
        public void StopITunesProcessWatcher()
        {
            try
            {
                if (iTunesProcessWatcher != null)
                {
                    iTunesProcessWatcher.Stop();
                    iTunesProcessWatcher.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                logger.Log("Handled exception: " + ex.ToString(), Category.Exception, Priority.Medium);
            }
        }

        private void LoadApplicationStarted()
        {
            CreateApplicationUserTempFolder();
            logger.Log("Application started ...", Category.Debug, Priority.Low);
            // Must come after the folder step; the value is read from a file through
            // TrialVersionUtils, not from the registry.
            applicationSettings.AppFirstUsageDate = GetInstalledDateFromRegistry();

            

            var analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
            analyticsApi.Init();

           
        }

        /// <summary>
        /// The same steps run for both folders: create the folder if it is missing, otherwise
        /// delete everything inside it. Anything left in either folder from an earlier run is
        /// therefore lost at startup. An exception on the first folder skips the second one and is
        /// only logged.
        /// </summary>
        private void CreateApplicationUserTempFolder()
        {
            try
            {
                logger.Log("Creating application user temp folder ... ", Category.Debug, Priority.Medium);
                if (!Directory.Exists(applicationConfiguration.ExtractedBackupFolder))
                {
                    logger.Log("Application user temp folder not found ... ", Category.Debug, Priority.Medium);
                    var applicationUserTempFolder = Directory.CreateDirectory(applicationConfiguration.ExtractedBackupFolder);

                    if (applicationUserTempFolder.Exists)
                        logger.Log("Application user temp folder successfully created " + applicationUserTempFolder.FullName, Category.Debug, Priority.Medium);
                    else logger.Log("Application user temp folder was created!!!" + applicationUserTempFolder.FullName, Category.Exception, Priority.High);
                }
                else
                {
                    logger.Log("Application user temp folder found ... ", Category.Debug, Priority.Medium);
                    var isCleared = FileUtils.DeleteAllFromFolder(new ZlpDirectoryInfo(applicationConfiguration.ExtractedBackupFolder));

                    if (isCleared) logger.Log("Application user temp folder found and cleaned successfully ... ", Category.Debug, Priority.Medium);
                    else logger.Log("Application user temp folder found but could not be cleaned successfully!!! ", Category.Exception, Priority.High);
                }


                if (!Directory.Exists(applicationConfiguration.CustomBackupFolder))
                {
                    logger.Log("CustomBackupFolder not found ... ", Category.Debug, Priority.Medium);
                    var customBackupFolder = Directory.CreateDirectory(applicationConfiguration.CustomBackupFolder);
                    if (customBackupFolder.Exists)
                        logger.Log("CustomBackupFolder successfully created " + customBackupFolder.FullName, Category.Debug, Priority.Medium);
                    else logger.Log("CustomBackupFolder was created!!!" + customBackupFolder.FullName, Category.Exception, Priority.High);
                }
                else
                {
                    logger.Log("CustomBackupFolder found ... ", Category.Debug, Priority.Medium);
                    var isCleared = FileUtils.DeleteAllFromFolder(new ZlpDirectoryInfo(applicationConfiguration.CustomBackupFolder));

                    if (isCleared) logger.Log("CustomBackupFolder found and cleaned successfully ... ", Category.Debug, Priority.Medium);
                    else logger.Log("CustomBackupFolder found but could not be cleaned successfully!!! ", Category.Exception, Priority.High);
                }


            }
            catch (System.Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }

        private System.DateTime? GetInstalledDateFromRegistry()
        {
            // Creates BaseAppDataFolder before the helper reads, or creates, the installed-date
            // file at InstalledDateLicenseFile.
            if (!Directory.Exists(applicationConfiguration.BaseAppDataFolder))
            {
                Directory.CreateDirectory(applicationConfiguration.BaseAppDataFolder);
            }

            return TrialVersionUtils.ReadOrCreateInstalledDateLicenseFile(applicationConfiguration.InstalledDateLicenseFile);
        }




    }


}
