/*
 * Reads call records from up to two SQLite databases in an iOS backup, one for iOS 5 to 7 and one
 * for iOS 8. It links each record to a contact and adds it to the call history list view model on
 * the UI dispatcher. When asked, it then runs two recovery helpers over the same database files
 * and inserts their results at the top of the list. Counters of retrieved and recovered records
 * are reset at the start of every run. They decide how many records show in trial mode and feed
 * the license text and the scan report entry built at the end. View models, views and the button
 * are fetched through the service locator rather than injected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Windows.Media.Imaging;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.CallHistoryModule.CalendarsButton;
using IPhoneRecovery.CallHistoryModule.CalendarsList;
using IPhoneRecovery.ContactsModule.ContactsList;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.CallHistory;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Models.ReportInfo;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.CallHistoryModule.Services
{
    /// <summary>
    /// The two recovery helpers and the two counters are fields, so they live as long as this
    /// service instance and are shared by every call to RecoverFromIOSBackup; that method resets
    /// the counters at its start but not the helpers.
    /// </summary>
    public class CallHistoryService : ICallHistoryService
    {
        /// <summary>
        /// File name of the iOS 5 to 7 call database inside the backup folder; SourceFilesName puts
        /// it at index 0.
        /// </summary>
        private const string CallHisotryIOS7641SqliteDbName = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";

        /// <summary>
        /// File name of the iOS 8 call database inside the backup folder; SourceFilesName puts it
        /// at index 1.
        /// </summary>
        private const string CallHisotryIOS8SqliteDbName = "5a4935c78a5255723f707230a451d79c540d2741";

        private List<CallHistory> recoveredFiltered;

        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;

        private IEventAggregator eventAggregator;

        private readonly IContactsService contactsService;

        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;

        private readonly IApplicationSettings applicationSettings;

        private readonly IRegionsService regionsService;

        private readonly ReportInfo _reportInfo;

        /// <summary>
        /// Created once per service and reused on every run; its RecoveredFiltered list is read
        /// after DoRecovery, and it is read even when the recovery algorithm is skipped.
        /// </summary>
        private CallHistorySQLiteRecovery recovery = new CallHistorySQLiteRecovery();

        private CallHistoryIOS8SQLiteRecovery recoveryIOS8 = new CallHistoryIOS8SQLiteRecovery();

        private string _trialMessageText;

        private bool _trialMessageGridVisibility;

        /// <summary>
        /// Number of live rows read from either database in the current run, including rows hidden
        /// in trial mode; it is incremented only inside dispatcher callbacks.
        /// </summary>
        private int retrieved;

        /// <summary>
        /// Number of records taken from the recovery helpers in the current run, including records
        /// hidden in trial mode.
        /// </summary>
        private int recovered;

        public CallHistoryService(IContactsService contactsService, IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IRegionsService regionsService, IDeviceLicenseManagementService deviceLicenseManagementService)
        {
            this.eventAggregator = eventAggregator;
            this.contactsService = contactsService;
            this.contactsService = contactsService;
            this.applicationSettings = applicationSettings;
            this.regionsService = regionsService;
            this.deviceLicenseManagementService = deviceLicenseManagementService;

            // The registry subkey name from the application configuration selects images for each
            // application; for a subkey of "App" the normal image path ends in
            // "Resources/App_CALL_HISTORY_small.png".
            string applicationName = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;


            // Image of recovery result.
            var sourceImage = String.Format(@"/IPhoneRecovery.CallHistoryModule;component/Resources/{0}_CALL_HISTORY_small.png", applicationName);
            // A relative pack URI into this assembly's compiled resources, so the image is loaded
            // from the component and not from a file on disk.
            var BitMapImage = new BitmapImage(new Uri(sourceImage, UriKind.Relative));

            // Pressed image of recovery result
            var sourceImagePressed = String.Format(@"/IPhoneRecovery.CallHistoryModule;component/Resources/{0}_CALL_HISTORY_white_small.png", applicationName);
            var BitMapImagePressed = new BitmapImage(new Uri(sourceImagePressed, UriKind.Relative));

            // Report entry holding the module title and the two images; RecoverFromIOSBackup
            // builds a separate entry with the counts for the scan report.
            _reportInfo = new ReportInfo
            {
                ModuleName = Properties.Resources.CallHistoryTitle,
                ReportInfoImage = BitMapImage,
                ReportInfoImagePressed = BitMapImagePressed
            };
        }

        /// <summary>
        /// Joins the backup folder with the iOS 5 to 7 file name, which relies on SourceFilesName
        /// keeping that name at index 0. The device is passed by ref only to hand it on to
        /// SourceFilesName, which does not reassign it.
        /// </summary>
        public string ConnectionFileFullPathIOS567(ref IDeviceInfo device)
        {
            return Path.Combine(device.BackupLocation, SourceFilesName(ref device)[0]);
        }

        /// <summary>
        /// Same as the iOS 5 to 7 path, but it takes index 1, the iOS 8 file name.
        /// </summary>
        public string ConnectionFileFullPathIOS8(ref IDeviceInfo device)
        {
            return Path.Combine(device.BackupLocation, SourceFilesName(ref device)[1]);
        }

        /// <summary>
        /// Returns a SQLite connection string only when the iOS 8 database file exists and is not
        /// empty, and null otherwise; RecoverFromIOSBackup uses null to skip both reading and
        /// recovery for that version.
        /// </summary>
        public string ConnectionStringIOS8(IDeviceInfo device)
        {
            string fullPath = ConnectionFileFullPathIOS8(ref device);
            // Creating a FileInfo for a missing file does not throw, but reading its Length would,
            // which is why File.Exists comes first in the condition below and short-circuits it.
            FileInfo fileInfo = new FileInfo(fullPath);

            // A zero-byte file counts as absent, so it gives null rather than a connection string.
            if (File.Exists(fullPath) && fileInfo.Length > 0)
            {
                return String.Format("data source={0}", fullPath);
            }

            return null;            
        }

        /// <summary>
        /// Applies the same existence and non-empty checks as ConnectionStringIOS8, but to the iOS
        /// 5 to 7 database file.
        /// </summary>
        public string ConnectionStringIOS567(IDeviceInfo device)
        {
            string fullPath = ConnectionFileFullPathIOS567(ref device);
            FileInfo fileInfo = new FileInfo(fullPath);

            if (File.Exists(fullPath) && fileInfo.Length > 0)
            {
                return String.Format("data source={0}", fullPath);
            }

            return null;
        }

        #region ICallHistoryService Members       
        
        /// <summary>
        /// Recovery module entry point; it passes everything unchanged to RecoverFromIOSBackup, so
        /// records are always read from the backup files.
        /// </summary>
        public void RecoverFromDevice(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            RecoverFromIOSBackup(ref device, ref sender, runRecoveryAlgorithm);
        }

        /// <summary>
        /// Changes to view models, views and the button all go through
        /// regionsService.CurrentDispatcher.Invoke, which waits for each callback, so a record is
        /// in the list before the next row is read. Sections run in a fixed order: iOS 5 to 7 rows,
        /// iOS 8 rows, the optional recovery pass, recovered records for each version, then one
        /// final UI update. A cancellation ends only the loop that sees it. Later loops stop at
        /// their first check, and the final update still runs with the counts reached so far.
        /// </summary>
        public void RecoverFromIOSBackup(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            // Reset before any dispatcher callback reads them, so the trial limits and the report
            // count only this run.
            retrieved = 0;
            recovered = 0;

            // Resolved on every run; this one list view model receives both the live and the
            // recovered records.
            ICallHistoryListViewModel model = ServiceLocator.Current.GetInstance<ICallHistoryListViewModel>();
            IContactsListViewModel modelContacts = ServiceLocator.Current.GetInstance<IContactsListViewModel>();

            // The first record of any kind enables this button; if the list is empty at the end,
            // it is disabled with its no-data state.
            ICallHistoryButtonView button = ServiceLocator.Current.GetInstance<ICallHistoryButtonView>();
            
            // Captured by every dispatcher callback below, so EnableButton is called at most once
            // per run.
            bool buttonEnabled = false;


            #region Call history IOS 5,6,7

            // Null when the iOS 5 to 7 database is missing or empty; this same value later decides
            // whether that version's recovery and recovered records are processed.
            string connectionStringCallessIOS567 = ConnectionStringIOS567(device);
           

            if (connectionStringCallessIOS567 != null)
            {
                using (SQLiteConnection cnn = new SQLiteConnection(connectionStringCallessIOS567))
                {
                    cnn.Open();

                    using (SQLiteCommand command = new SQLiteCommand(cnn))
                    {
                        // SQLite converts the stored Unix seconds into a local time string.
                        // Ordering by date descending, then by ROWID and id, puts the newest calls
                        // first in the list.
                        string callHistorySql =
                            "SELECT ROWID, address, datetime([date], 'unixepoch','localtime') AS CallDate, duration, flags, id, country_code, network_code FROM call order by [date] desc, ROWID, id";

                        command.CommandText = callHistorySql;
                        command.Prepare();

                        using (SQLiteDataReader rdr = command.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Checked after each Read, so a cancellation stops the loop before
                                // the current row becomes a record.
                                if (sender.CancellationPending)
                                {
                                    break;
                                }

                                // Column names must match the query's aliases; CallDate is the
                                // converted date string, not the raw date column.
                                var newCallHistory = new CallHistory
                                                     {
                                                         RowId = rdr.GetInt64("ROWID"),
                                                         Address = rdr.GetStringOrHyphen("address"),
                                                         Date = rdr.GetStringOrHyphen("CallDate"),
                                                         Duration = rdr.GetInt64OrNull("duration"),
                                                         Flags = rdr.GetInt32OrNull("flags"),
                                                         ContactRowId = rdr.GetInt64("id"),
                                                         MobileCountryCode = rdr.GetStringOrHyphen("country_code"),
                                                         MobileNetworkCode = rdr.GetStringOrHyphen("network_code"),
                                                     };

                                // An id of -1 means the row has no contact row id, so the contact
                                // is looked up by the record's address as a phone number; any
                                // other id is looked up by contact row id.
                                if (newCallHistory.ContactRowId == -1)
                                {
                                    var contactFound = contactsService.FindContactByPhoneNumber(newCallHistory.Address);
                                    if (contactFound != null)
                                    {
                                        newCallHistory.Contact = contactFound;
                                    }
                                    else
                                    {
                                        // A record with no matching contact still gets a Contact
                                        // with empty first and last names, so every record added
                                        // here has a non-null Contact.
                                        var newUnknownContact = new Contact { FirstName = "", LastName = "" };
                                        newCallHistory.Contact = newUnknownContact;
                                    }
                                }
                                else
                                {
                                    var contactFound = contactsService.FindContactByContactRowId(newCallHistory.ContactRowId);
                                    if (contactFound != null)
                                    {
                                        newCallHistory.Contact = contactFound;
                                    }
                                    else
                                    {
                                        var newUnknownContact = new Contact { FirstName = "", LastName = "" };
                                        newCallHistory.Contact = newUnknownContact;
                                    }
                                }

                                // Runs on the UI thread; retrieved is both checked and incremented
                                // inside this one callback, so each row sees the count left by the
                                // rows before it.
                                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                                                                                   {
                                                                                       // In Licence mode every row is shown. In any other
                                                                                       // mode a row is shown only while fewer than 20 were
                                                                                       // counted, so rows 1 to 20 appear and later rows are
                                                                                       // only counted. Example: 37 rows give 20 list
                                                                                       // entries and retrieved = 37.
                                                                                       if ((deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals (DeviceDisplayMode.Licence)) || retrieved < 20)
                                                                                       {
                                                                                           model.CallHistory.Add(newCallHistory);
                                                                                         
                                                                                       }

                                                                                       // Incremented whether or not the row was shown,
                                                                                       // because the license text and the report need the
                                                                                       // full total.
                                                                                       retrieved++;
                                                                                       if (!buttonEnabled) {
                                                                                           button.EnableButton();
                                                                                           buttonEnabled = true;
                                                                                       }
                                                                                   }));
                            }
                        }
                    }
                }
            }

            #endregion

            #region Call history IOS 8
            
            // Null when the iOS 8 database is missing or empty. This section runs after the iOS 5
            // to 7 section, so when both files exist, iOS 8 rows follow the older rows in the
            // list.
            string connectionStringCallessIOS8 = ConnectionStringIOS8(device);
            

            if (connectionStringCallessIOS8 != null)
            {
                using (SQLiteConnection cnn = new SQLiteConnection(connectionStringCallessIOS8))
                {
                    cnn.Open();

                    using (SQLiteCommand command = new SQLiteCommand(cnn))
                    {
                        // ZDATE is shifted by the fixed offset 978307200 before SQLite reads it as
                        // Unix seconds and converts it to a local time string; ordering by ZDATE
                        // descending puts the newest calls first.
                        var callHistorySql = @"SELECT Z_PK, ZADDRESS, datetime(ZDATE + 978307200, 'unixepoch','localtime') AS CallDate, ZDURATION, ZCALLTYPE, ZISO_COUNTRY_CODE, ZORIGINATED FROM ZCALLRECORD order by ZDATE desc, Z_PK";

                        command.CommandText = callHistorySql;
                        command.Prepare();

                        using (SQLiteDataReader rdr = command.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                if (sender.CancellationPending)
                                {
                                    break;
                                }

                                // This table has no contact id column, so ContactRowId is fixed at
                                // -1 and each iOS 8 record is matched by phone number below. There
                                // is no network code, and duration is set separately.
                                var newCallHistory = new CallHistory
                                                     {
                                                         RowId = rdr.GetInt64("Z_PK"),
                                                         Address = rdr.GetStringOrHyphen("ZADDRESS"),
                                                         Date = rdr.GetStringOrHyphen("CallDate"),
                                                         Flags = rdr.GetInt32OrNull("ZCALLTYPE"),
                                                         ContactRowId = -1,
                                                         MobileCountryCode = rdr.GetStringOrHyphen("ZISO_COUNTRY_CODE"),
                                                         ZOriginated = rdr.GetBooleanOrNull("ZORIGINATED")
                                                     };

                                // Duration is read as a floating value, and Convert.ToInt64 rounds
                                // it to the nearest whole number instead of truncating, so 12.6
                                // becomes 13. A null duration leaves Duration unset on the record.
                                var ZDURATION = rdr.GetFloatNull("ZDURATION");
                                if (ZDURATION != null)
                                {
                                    long InfoDuration = Convert.ToInt64(ZDURATION);
                                    newCallHistory.Duration = InfoDuration;
                                } else {
                                    ZDURATION=0;
                                }


                                if (newCallHistory.ContactRowId == -1)
                                {
                                    var contactFound = contactsService.FindContactByPhoneNumber(newCallHistory.Address);
                                    if (contactFound != null)
                                    {
                                        newCallHistory.Contact = contactFound;
                                    }
                                    else
                                    {
                                        var newUnknownContact = new Contact { FirstName = "", LastName = "" };
                                        newCallHistory.Contact = newUnknownContact;
                                    }
                                }
                                else
                                {
                                    var contactFound = contactsService.FindContactByContactRowId(newCallHistory.ContactRowId);
                                    if (contactFound != null)
                                    {
                                        newCallHistory.Contact = contactFound;
                                    }
                                    else
                                    {
                                        var newUnknownContact = new Contact { FirstName = "", LastName = "" };
                                        newCallHistory.Contact = newUnknownContact;
                                    }
                                }

                                // Uses the same trial rule and the same retrieved counter as the
                                // iOS 5 to 7 section; if 15 older rows were already counted, only
                                // the first 5 iOS 8 rows are shown.
                                regionsService.CurrentDispatcher.Invoke(
                                    new Action(() =>
                                               {
                                                   if ((deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals (DeviceDisplayMode.Licence)) || retrieved < 20)
                                                   {

                                                       model.CallHistory.Add(newCallHistory);

                                                   }

                                                   // Incremented for hidden rows too, so the final
                                                   // totals cover both databases.
                                                   retrieved++;
                                                   if (!buttonEnabled) {
                                                       button.EnableButton();
                                                       buttonEnabled = true;
                                                   }
                                               }));
                            }
                        }
                    }
                }
            }

            #endregion

            #region Recovered call History           

            // When runRecoveryAlgorithm is false, DoRecovery is skipped, but the RecoveredFiltered
            // lists below are still read from the reused helper objects.
            if (runRecoveryAlgorithm)
            {
                // Iphone OS 5,6,7
                if (connectionStringCallessIOS567 != null)
                {
                    // The helper gets the database file path, not the connection string, and it
                    // runs only when that version's file passed the existence and size checks.
                    recovery.DoRecovery(ConnectionFileFullPathIOS567(ref device), ref sender);
                }
                // Iphone OS 8
                if (connectionStringCallessIOS8 != null)
                {
                    recoveryIOS8.DoRecovery(ConnectionFileFullPathIOS8(ref device), ref sender);
                }                
            }

            // Recovered call history records first IOS 5,6,7
            if (connectionStringCallessIOS567 != null)
            {
                // Recovered records are matched by address only; unlike live rows, they have no
                // contact row id branch.
                foreach (var callHistoryRecovered in recovery.RecoveredFiltered)
                {
                    // A cancellation stops adding recovered records, and the final update below
                    // still runs with the counts reached so far.
                    if (sender.CancellationPending)
                    {
                        break;
                    }

                    var contactFound = contactsService.FindContactByPhoneNumber(callHistoryRecovered.Address);
                    if (contactFound != null)
                    {
                        callHistoryRecovered.Contact = contactFound;
                    }
                    else
                    {
                        // Unmatched recovered records get an empty-named Contact, as live rows do.
                        var newUnknownContact = new Contact { FirstName = "", LastName = "" };
                        callHistoryRecovered.Contact = newUnknownContact;
                    }

                    regionsService.CurrentDispatcher.Invoke(new Action(() =>
                                                                           {
                                                                               // In Licence mode every recovered record is shown.
                                                                               // Otherwise only the first 5 counted are shown, and
                                                                               // the recovered counter is shared by both versions.
                                                                               // Inserting at index 0 puts each shown record above
                                                                               // everything already listed, so recovered records
                                                                               // end up at the top in reverse order of enumeration.
                                                                               if ((deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals (DeviceDisplayMode.Licence)) || recovered < 5)
                                                                               {
                                                                                   model.CallHistory.Insert(0, callHistoryRecovered);                                                                                   
                                                                               }

                                                                               // Counted even when hidden, for the license text and
                                                                               // the report.
                                                                               recovered++;
                                                                               if (!buttonEnabled) {
                                                                                   button.EnableButton();
                                                                                   buttonEnabled = true;
                                                                               }

                                                                         }));
                }
            }

            // Recovered call history records second IOS 8
            if (connectionStringCallessIOS8 != null)
            {
                // Runs after the iOS 5 to 7 recovered records, so its records are inserted above
                // them and, in trial mode, share whatever remains of the 5-record limit.
                foreach (var callHistoryRecovered in recoveryIOS8.RecoveredFiltered)
                {
                    if (sender.CancellationPending)
                    {
                        break;
                    }

                    var contactFound = contactsService.FindContactByPhoneNumber(callHistoryRecovered.Address);
                    if (contactFound != null)
                    {
                        callHistoryRecovered.Contact = contactFound;
                    }
                    else
                    {
                        var newUnknownContact = new Contact { FirstName = "", LastName = "" };
                        callHistoryRecovered.Contact = newUnknownContact;
                    }

                    regionsService.CurrentDispatcher.Invoke(new Action(() =>
                                                                           {
                                                                               if ((deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals (DeviceDisplayMode.Licence)) || recovered < 5)
                                                                               {
                                                                                   model.CallHistory.Insert(0, callHistoryRecovered);
                                                                                  
                                                                               }

                                                                               recovered++;
                                                                               if (!buttonEnabled) {
                                                                                   button.EnableButton();
                                                                                   buttonEnabled = true;
                                                                               }

                                                                         }));
                }
            }

            #endregion
            

            // Final update, run once after all sections: it sets the button state, the license
            // text and the scan report entry from the two counters.
            regionsService.CurrentDispatcher.Invoke(new Action(() =>
                                                                   {
                                                                       // If the list is still empty, the button gets its
                                                                       // no-data state; otherwise it keeps the state the
                                                                       // first record gave it.
                                                                       if (model.CallHistory.Count == 0)
                                                                       {
                                                                           button.DisableButtonNoData();
                                                                       }

                                                                       ICallHistoryListView view = ServiceLocator.Current.GetInstance<ICallHistoryListView>();
                                                                       var displayedRetrieved = 0;
                                                                       var displayedRecovered = 0;

                                                                       // In trial mode the displayed counts are the totals
                                                                       // capped at 20 retrieved and 5 recovered, matching
                                                                       // the limits used while adding records. Example:
                                                                       // retrieved 37 and recovered 3 give
                                                                       // displayedRetrieved 20 and displayedRecovered 3.
                                                                       // The view then receives (3, 3, 20, 37), with the
                                                                       // recovered values in the deleted slots and the
                                                                       // retrieved values in the existing slots.
                                                                       if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals (DeviceDisplayMode.Trial))
                                                                       {
                                                                           // retrieved > 19 means at least 20 rows were
                                                                           // counted, so exactly 20 were shown; recovered > 4
                                                                           // likewise means exactly 5 recovered records were
                                                                           // shown.
                                                                           if (retrieved > 19)
                                                                           {
                                                                               displayedRetrieved = 20;                                                                               
                                                                               if (recovered > 4)
                                                                               {
                                                                                   displayedRecovered = 5;
                                                                               }
                                                                               else
                                                                               {
                                                                                   displayedRecovered = recovered;
                                                                               }
                                                                           }
                                                                           else
                                                                           {
                                                                               displayedRetrieved = retrieved;
                                                                               if (recovered > 4)
                                                                               {
                                                                                   displayedRecovered = 5;
                                                                               }
                                                                               else
                                                                               {
                                                                                   displayedRecovered = recovered;
                                                                               }
                                                                           }

                                                                           //Info for the licence execution    
                                                                           view.SetLicenseTextVariables(displayedRecovered, recovered, displayedRetrieved, retrieved);
                                                                           view.SetLicenseText(false);
                                                                           // The license text is made visible only in trial
                                                                           // mode; Licence mode hides it below.
                                                                           view.SetVisibilityLicenseText(true);
                                                                       }
                                                                       else if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals (DeviceDisplayMode.Licence))
                                                                       {

                                                                           // In Licence mode nothing was held back, so the
                                                                           // displayed counts equal the totals. In any other
                                                                           // mode both displayed counts stay 0 and the license
                                                                           // text visibility is left unchanged.
                                                                           displayedRecovered = recovered;
                                                                           displayedRetrieved = retrieved;

                                                                           view.SetVisibilityLicenseText(false);
                                                                       }
                                                                       

                                                                       // Add the report info
                                                                       IScanReportDialogWindowViewModel scanReportDialogWindowModel = ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();

                                                                       // One entry is added per run with order index 4; the
                                                                       // retrieved and recovered counts are full totals,
                                                                       // while the displayed counts are what the list
                                                                       // actually shows.
                                                                       scanReportDialogWindowModel.ReportInfos.Add(new ReportInfo
                                                                                                                   {
                                                                                                                       OrderIndex = 4, 
                                                                                                                       ModuleName = "Calls", 
                                                                                                                       RetrievedCount = retrieved,
                                                                                                                       DisplayedRetrievedCount = displayedRetrieved,
                                                                                                                       RecoveredCount = recovered,
                                                                                                                       DisplayedRecoveredCount = displayedRecovered,
                                                                                                                   });
                                                                   }
                                                               )); 
        }

        public string ModuleOrderIndex()
        {
            return "300";
        }

        // Return the group of the module in the scan report (Personal Info / Input-Output)
        public RecoveryGroup RecoveryGroup()
        {
            return Infrastructure.Services.RecoveryGroup.PersonalInfo;
        }

        /// <summary>
        /// Empties the list and clears the selection on the view model that the service locator
        /// returns. It does not reset the counters, which the next RecoverFromIOSBackup resets
        /// itself.
        /// </summary>
        public void ClearViewModel()
        {
            ICallHistoryListViewModel viewModel = ServiceLocator.Current.GetInstance<ICallHistoryListViewModel>();

            viewModel.CallHistory.Clear();
            viewModel.SelectedCallHistory = null;
        }

        #endregion

        /// <summary>
        /// Builds a new array on each call, with the iOS 5 to 7 name at index 0 and the iOS 8 name
        /// at index 1. Both path methods index it by position, so this order must be kept. The
        /// device argument is not read.
        /// </summary>
        public string[] SourceFilesName(ref IDeviceInfo device)
        {
            string[] toReturn = { CallHisotryIOS7641SqliteDbName, CallHisotryIOS8SqliteDbName };
            return toReturn;
        }

        public void PopulateViewModel(LicenseMode licenseMode)
        {
        }

        public void Display(string customSortTypeString, bool timeline)
        {
        }
    }
}
