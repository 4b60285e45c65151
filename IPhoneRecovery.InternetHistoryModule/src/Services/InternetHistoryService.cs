/*
 * Reads browser history out of a device backup folder and fills the shared list view model, then
 * posts the counts to the scan report view model. RecoverFromIOSBackup gets candidate file names
 * from SourceFilesName and first tries a binary property list under its "WebHistoryDates" key.
 * Only if that file is missing or empty, and a second name exists, does it query a SQLite database
 * instead. Every entry is handed to the UI dispatcher synchronously, where the display cap, the
 * retrieved counter and the one-time button enabling are applied. A final dispatcher step sets the
 * button, the license text and the report line, after either branch, after cancellation, or when
 * no file was found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

using IPhoneRecovery.ApplicationSettings.Common;
using Microsoft.Practices.Composite.Logging;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;
using System.Data.SQLite;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.InternetHistoryModule.InternetHistoryButton;
using IPhoneRecovery.InternetHistoryModule.InternetHistoryList;
using IPhoneRecovery.InternetHistoryModule.Model;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models;
using IPhoneRecovery.Util;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.Infrastructure.ViewModels;
using System.Runtime.Serialization.Plists;

namespace IPhoneRecovery.InternetHistoryModule.Services
{
    public class InternetHistoryService : IInternetHistoryService, IRecoveryModule
    {
        private readonly ILoggerFacade logger;

        /// <summary>
        /// File names looked up directly inside the backup folder; SourceFilesName chooses among
        /// them by major OS version.
        /// </summary>
        private const string InternetHistoryFileNameIOS82 = "e74113c185fd8297e140cfcf9c99436c5cc06b57";
        private const string InternetHistoryFileNameIOS7 = "ed50eadf14505ef0b433e0c4a380526ad6656d3a";
        private const string InternetHistoryFileNameIOS123456 = "1d6740792a2b845f4c1e6220c43906d7f0afe8ab";

        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        private readonly IApplicationSettings applicationSettings;
        private readonly IRegionsService regionsService;
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;

        /// <summary>
        /// Per-run counters reset at the start of RecoverFromIOSBackup; retrieved is changed only
        /// inside dispatcher callbacks.
        /// </summary>
        private int recovered;
        private int retrieved;

        public InternetHistoryService(ILoggerFacade logger, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IRegionsService regionsService,
            IDeviceLicenseManagementService deviceLicenseManagementService)
        {
            this.logger = logger;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.regionsService = regionsService;
            this.deviceLicenseManagementService = deviceLicenseManagementService;

            // Builds relative resource URIs from the configured registry sub-key, so a sub-key "X"
            // gives ".../Resources/X_INTERNET_small.png".
            String registrySubKey = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;
            String partialUriGreyscaleSource = @"/IPhoneRecovery.InternetHistoryModule;component/Resources/" + registrySubKey + "_INTERNET_small.png";
            var imageGreyscaleSource = new BitmapImage(new Uri(partialUriGreyscaleSource, UriKind.Relative));

            String partialUriColoredSource = @"/IPhoneRecovery.InternetHistoryModule;component/Resources/" + registrySubKey + "_INTERNET_white_small.png";
            var imageColoredSource = new BitmapImage(new Uri(partialUriColoredSource, UriKind.Relative));
        }

        /// <summary>
        /// The worker is passed on so the recovery loops can poll its CancellationPending flag.
        /// </summary>
        public void RecoverFromDevice(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            RecoverFromIOSBackup(ref device, ref sender, runRecoveryAlgorithm);
        }

        /// <summary>
        /// Returns a SQLite connection string such as "data source=&lt;backup&gt;\&lt;name&gt;"
        /// only for an existing, non-empty file; otherwise it returns null.
        /// </summary>
        public string ConnectionStringIOS(IDeviceInfo device, string fileName)
        {
            String filePath = Path.Combine(device.BackupLocation, fileName);
            var info = new FileInfo(filePath);
            if (info.Exists && info.Length > 0)
            {
                return "data source=" + filePath;
            }
            return null;
        }

        public void RecoverFromIOSBackup(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            // Counters restart for each run, but the list is not cleared here; earlier entries
            // stay until ClearViewModel is called.
            this.retrieved = 0;
            this.recovered = 0;

            IInternetHistoryListViewModel viewModel = ServiceLocator.Current.GetInstance<IInternetHistoryListViewModel>();
            IInternetHistoryButtonView button = ServiceLocator.Current.GetInstance<IInternetHistoryButtonView>();
            // Captured by the dispatcher callbacks so EnableButton is called at most once per run.
            bool buttonEnabled = false;

            // Index 0 is always valid because every branch of SourceFilesName returns at least one
            // name.
            FileInfo historyFileInfo = new FileInfo(Path.Combine(device.BackupLocation, SourceFilesName(ref device)[0]));
            if (historyFileInfo.Exists && historyFileInfo.Length > 0)
            {
                var plistReader = new BinaryPlistReader();
                // A root that is not a dictionary gives null through the "as" cast, and the whole
                // property-list branch is skipped.
                var dataXmlPropertyList = plistReader.ReadObject(historyFileInfo.FullName) as IDictionary;

                if (dataXmlPropertyList != null && dataXmlPropertyList.Contains("WebHistoryDates"))
                {
                    // This cast sits outside the per-entry try, so a value that is not an object
                    // array throws out of the method.
                    var historyEntries = (Object[])dataXmlPropertyList["WebHistoryDates"];

                    for (int i = 0; i < historyEntries.Length; i++)
                    {
                            // Cancellation stops the loop, but the final dispatcher step below
                            // still runs, so partial results are counted and reported.
                            if (sender.CancellationPending) break;

                            double progressPercentage = ((double)i / (double)historyEntries.Length) * 100;

                            Object historyEntryObj = historyEntries[i];

                            InternetHistoryEntry internetHistoryEntry = new InternetHistoryEntry();
                            try
                            {
                                // Entries of any other shape throw InvalidCastException, which the
                                // catch below logs before moving to the next entry.
                                var historyEntry = (Dictionary<Object, Object>)historyEntryObj;

                                // Each field repeats the same lookup twice: no match yields the
                                // default pair with a null Value, giving string.Empty. More than
                                // one matching key makes SingleOrDefault throw, and the entry is
                                // then skipped.
                                internetHistoryEntry.Url = (historyEntry.SingleOrDefault(pair => pair.Key.ToString().Equals("")).Value != null)
                                                               ? historyEntry.SingleOrDefault(pair => pair.Key.ToString().Equals("")).Value.ToString()
                                                               : string.Empty;
                                // Title takes the one key that starts with "title"; two such keys
                                // make the entry fail and be skipped.
                                internetHistoryEntry.Title = (historyEntry.SingleOrDefault(pair => pair.Key.ToString().StartsWith("title")).Value != null)
                                                                 ? historyEntry.SingleOrDefault(pair => pair.Key.ToString().StartsWith("title")).Value.ToString()
                                                                 : string.Empty;
                                // A missing date becomes string.Empty, and double.Parse throws on
                                // it, so the entry is dropped. The invariant culture makes "1.5"
                                // parse with a dot as the decimal separator whatever the machine
                                // locale.
                                internetHistoryEntry.LastVisitedDate = DateUtils.ConvertToString(double.Parse((historyEntry.SingleOrDefault(pair => pair.Key.ToString().StartsWith("lastVisitedDate")).Value != null)
                                                                                                                  ? historyEntry.SingleOrDefault(pair => pair.Key.ToString().StartsWith("lastVisitedDate")).Value.ToString()
                                                                                                                  : string.Empty, CultureInfo.InvariantCulture));
                                // A missing count throws, so the entry is dropped.
                                internetHistoryEntry.VisitCount = int.Parse((historyEntry.SingleOrDefault(pair => pair.Key.ToString().StartsWith("visitCount")).Value != null)
                                                                                  ? historyEntry.SingleOrDefault(pair => pair.Key.ToString().StartsWith("visitCount")).Value.ToString()
                                                                                  : string.Empty, CultureInfo.InvariantCulture);

                                    // Invoke blocks the worker until the UI thread runs the
                                    // callback, so the list and the counters are only changed on
                                    // the dispatcher thread, in order.
                                    this.regionsService.CurrentDispatcher.Invoke(new Action(() =>
                                                                                                {
                                                                                                    // Outside Expanded mode only the first 20 entries
                                                                                                    // reach the list, while retrieved counts them all:
                                                                                                    // 35 entries in Minimized mode leave 20 in the list
                                                                                                    // and retrieved at 35.
                                                                                                    if (this.deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Expanded) || this.retrieved < 20)
                                                                                                    {
                                                                                                        viewModel.InternetHistoryEntriesList.Add(internetHistoryEntry);
                                                                                                    }
                                                                                                    this.retrieved++;

                                                                                                    if (!buttonEnabled)
                                                                                                    {
                                                                                                        button.EnableButton();
                                                                                                        buttonEnabled = true;
                                                                                                    }
                                                                                                }));
                            }
                            catch (Exception ex)
                            {
                                // Failures are logged per entry at Medium priority, and the loop
                                // goes on with the next entry.
                                logger.Log(ex.ToString(), Category.Exception, Priority.Medium);
                            }
                        }
                }
            }
            else if (SourceFilesName(ref device).Length > 1)
            {
                // This path is reached only when the property-list file is missing or empty, and
                // only for major version 7 or above, the one SourceFilesName gives a second name.
                FileInfo historyDbFileInfo = new FileInfo(Path.Combine(device.BackupLocation, SourceFilesName(ref device)[1]));
                if (historyDbFileInfo.Exists && historyDbFileInfo.Length > 0)
                {
                    // The file was just checked to exist and be non-empty, so ConnectionStringIOS
                    // returns a real connection string here rather than null.
                    using (SQLiteConnection sqlc = new SQLiteConnection(ConnectionStringIOS(device, SourceFilesName(ref device)[1])))
                    {
                        sqlc.Open();
                        using (SQLiteCommand sql_cmd = new SQLiteCommand(sqlc))
                        {
                            // The join gives one row per visit, not per URL, so a page visited
                            // three times yields three entries, newest first, with ties ordered by
                            // visit id.
                            string strHistoryItems = "SELECT hv.id, title, visit_time, url, visit_count " +
                                " FROM history_visits hv inner join history_items hi on hv.history_item = hi.id order by visit_time desc, hv.id";

                            sql_cmd.CommandText = strHistoryItems;
                            sql_cmd.Prepare();
                            //begin select
                            using (SQLiteDataReader reader = sql_cmd.ExecuteReader())
                            {

                                while (reader.Read())
                                {
                                    if (sender.CancellationPending) break;

                                    InternetHistoryEntry internetHistoryEntry = new InternetHistoryEntry()
                                    {
                                        Url = reader.GetStringOrHyphen("url"),
                                        Title = reader.GetStringOrHyphen("title")
                                    };

                                    // A NULL visit_count is shown as 0.
                                    Int32? visitCount = reader.GetInt32OrNull("visit_count");
                                    if (visitCount != null)
                                        internetHistoryEntry.VisitCount = (int)visitCount;
                                    else
                                        internetHistoryEntry.VisitCount = 0;

                                    // A NULL visit_time is shown as "-" instead of a formatted
                                    // date.
                                    Double? dateTime = reader.GetDoubleOrNull("visit_time");
                                    if (dateTime != null)
                                        internetHistoryEntry.LastVisitedDate = DateUtils.ConvertToString((double)dateTime);
                                    else
                                        internetHistoryEntry.LastVisitedDate = "-";



                                    // Same cap, counting and one-time button enabling as in the
                                    // property-list branch.
                                    this.regionsService.CurrentDispatcher.Invoke(new Action(() =>
                                                                                                {
                                                                                                    if (this.deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Expanded) || this.retrieved < 20)
                                                                                                    {
                                                                                                        viewModel.InternetHistoryEntriesList.Add(internetHistoryEntry);
                                                                                                    }
                                                                                                    this.retrieved++;

                                                                                                    if (!buttonEnabled)
                                                                                                    {
                                                                                                        button.EnableButton();
                                                                                                        buttonEnabled = true;
                                                                                                    }
                                                                                                }));

                                }
                            }//end using
                        }
                    }//end usings
                }
            }

            // Runs once at the end of every call, whichever branch ran, even if none did.
            this.regionsService.CurrentDispatcher.Invoke(new Action(() =>
                                                                        {
                                                                            //If no history entries are recovered, disable the Button
                                                                            if (viewModel.InternetHistoryEntriesList.Count == 0) button.DisableButtonNoData();

                                                                            // The list view is resolved on the UI thread so its
                                                                            // license text can be updated.
                                                                            IInternetHistoryListView viewOfList = ServiceLocator.Current.GetInstance<IInternetHistoryListView>();

                                                                            // Both stay 0 unless one of the two modes below
                                                                            // matches; recoveredDisplayCount stays 0 in
                                                                            // Minimized mode.
                                                                            int recoveredDisplayCount = 0; // Number of history entries recovered
                                                                            int retrievedDisplayCount = 0; // Number of history entries retrieved

                                                                            // Minimized mode clamps the shown retrieved count to
                                                                            // the 20-entry cap: 12 retrieved shows 12, 35
                                                                            // retrieved shows 20. The true totals are passed
                                                                            // alongside for the license text.
                                                                            if (this.deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Minimized))
                                                                            {
                                                                                if (this.retrieved < 20)
                                                                                {
                                                                                    retrievedDisplayCount = this.retrieved;                    
                                                                                }
                                                                                else
                                                                                {
                                                                                    retrievedDisplayCount = 20;
                                                                                    
                                                                                }
                                                                                viewOfList.SetLicenseTextVariables(recoveredDisplayCount, this.recovered, retrievedDisplayCount, this.retrieved);
                                                                                viewOfList.SetLicenseText(false);
                                                                                viewOfList.SetVisibilityLicenseText(true);
                                                                            }
                                                                            else if (this.deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Expanded))
                                                                            {
                                                                                // Expanded mode shows the real totals and hides the
                                                                                // license text, because nothing was held back.
                                                                                recoveredDisplayCount = this.recovered;
                                                                                retrievedDisplayCount = this.retrieved;
                                                                                viewOfList.SetVisibilityLicenseText(false);
                                                                            }

                                                                            // Pass report information to IScanReportDialogWindowViewModel
                                                                            IScanReportDialogWindowViewModel scanDialogViewModel = ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();
                                                                            // Adds one report line per call, so repeated runs
                                                                            // add repeated lines unless the report list is
                                                                            // cleared elsewhere.
                                                                            scanDialogViewModel.ReportInfos.Add(new Models.ReportInfo.ReportInfo { OrderIndex = 9, ModuleName = "Safari", RetrievedCount = this.retrieved, DisplayedRetrievedCount = retrievedDisplayCount, RecoveredCount = this.recovered, DisplayedRecoveredCount = recoveredDisplayCount });
                                                                        }));
        }

        public string ModuleOrderIndex()
        {
            return "600";
        }

        public RecoveryGroup RecoveryGroup()
        {
            return IPhoneRecovery.Infrastructure.Services.RecoveryGroup.OneButtonHeadline;
        }

        /// <summary>
        /// Resolves the shared list view model and empties it, removing everything earlier runs
        /// appended.
        /// </summary>
        public void ClearViewModel()
        {
            IInternetHistoryListViewModel viewModel = ServiceLocator.Current.GetInstance<IInternetHistoryListViewModel>();
            viewModel.InternetHistoryEntriesList.Clear();
        }

        /// <summary>
        /// A major version of -1 gives only the property-list name, so the SQLite fallback is never
        /// tried. A version of 7 or more, for example 8, gives the property-list name, then the
        /// database name. Any other value, such as 0 to 6, gives only the older name.
        /// </summary>
        public string[] SourceFilesName(ref IDeviceInfo device)
        {
            int majVersion = device.IosMajorProductVersion;
            if (majVersion == -1) return new string[] { InternetHistoryFileNameIOS7 };
            if (majVersion >= 7) return new string[] { InternetHistoryFileNameIOS7, InternetHistoryFileNameIOS82 };
            return new string[] { InternetHistoryFileNameIOS123456 };
        }

        public void PopulateViewModel(LicenseMode licenseMode)
        {
        }
    }
}
