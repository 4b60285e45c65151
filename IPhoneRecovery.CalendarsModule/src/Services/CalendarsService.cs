/*
 * Reads calendar entries from an iOS backup's calendar SQLite database into the shared list view
 * model, and on request adds entries restored by a recovery pass. A button view is enabled or
 * disabled to show whether any data exists. RecoverFromIOSBackup finds the database through
 * ConnectionFileFullPath and ConnectionString, picks a query by the device's iOS major version,
 * and pushes each row to the UI through the regions service dispatcher. The retrieved and
 * recovered counters are shared between those dispatcher callbacks and the final block, which caps
 * the displayed counts by license mode and adds a scan-report entry. ClearViewModel empties that
 * list model and its selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.ApplicationSettings.Registration;
using IPhoneRecovery.CalendarsModule.CalendarsButton;
using IPhoneRecovery.CalendarsModule.CalendarsList;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Utils;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.Calendar;
using IPhoneRecovery.Models.ReportInfo;
using IPhoneRecovery.Util;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.CalendarsModule.Services
{
    public class CalendarsService : ICalendarsService, IRecoveryModule
    {
        /// <summary>
        /// File name of the calendar database inside the backup folder, returned by SourceFilesName
        /// and joined to the backup location.
        /// </summary>
        private const string CalendarsSqliteDbName = "2041457d5fe04d39d0ab481178355df6781e6858"; 

        /// <summary>
        /// One recovery helper per schema: this one serves iOS 5 and later, the next one iOS 4 and
        /// earlier.
        /// </summary>
        private AppointmentsSQLiteRecovery recoveryAppointments = new AppointmentsSQLiteRecovery();
        private AppointmentsIOS4SQLiteRecovery recoveryAppointmentsIOS4 = new AppointmentsIOS4SQLiteRecovery();
        /// <summary>
        /// Holds whichever helper's RecoveredFiltered list the latest recovery run produced.
        /// </summary>
        private List<Appointment> recoveredFiltered;

        private IEventAggregator eventAggregator;
        private IRegionsService regionsService;
        private IApplicationSettings applicationSettings;
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;


        private readonly ReportInfo _reportInfo;


        /// <summary>
        /// Count of recovered entries seen in the current run, including those not displayed.
        /// </summary>
        private int recovered;
        /// <summary>
        /// Count of live rows read in the current run, including those not displayed.
        /// </summary>
        private int retrieved;

        public CalendarsService(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IRegionsService regionsService, IDeviceLicenseManagementService deviceLicenseManagementService)
        {
            
            this.eventAggregator = eventAggregator;
            this.regionsService = regionsService;
            this.applicationSettings = applicationSettings;
            this.deviceLicenseManagementService = deviceLicenseManagementService;

            // Builds relative resource URIs for the small icon and its white variant, prefixed
            // with the configured registry subkey.
            String appNameAndVersion = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;

            String imageButtonContent = "/IPhoneRecovery.CalendarsModule;component/Resources/"+appNameAndVersion+ "_CALENDAR_small.png";
            Uri imageButtonContentUri = new Uri(imageButtonContent, UriKind.Relative);
            BitmapImage imageButtonContentBitmapImage = new BitmapImage(imageButtonContentUri);

            String imageButtonContentOver = "/IPhoneRecovery.CalendarsModule;component/Resources/"+appNameAndVersion+ "_CALENDAR_white_small.png";
            Uri imageButtonContentOverUri = new Uri(imageButtonContentOver, UriKind.Relative);
            BitmapImage imageButtonContentOverBitmapImage = new BitmapImage(imageButtonContentOverUri);
        }


        #region IRecoveryModule Members

        public List<ReportInfo> GenerateReportInfos()
        {
            return new List<ReportInfo> {_reportInfo};
        }
        public ReportInfo ReportInfo()
        {
            return _reportInfo;
        }

        /// <summary>
        /// Joins the device's backup location with the first and only source file name.
        /// </summary>
        public String ConnectionFileFullPath(ref IDeviceInfo device)
        {
            return Path.Combine(device.BackupLocation, SourceFilesName(ref device)[0]);
        }

        


        /// <summary>
        /// Returns null when the database file is missing or zero bytes long. RecoverFromIOSBackup
        /// treats null as no data and disables the button.
        /// </summary>
        public String ConnectionString(IDeviceInfo device)
        {
            var connectionFileFullPath = ConnectionFileFullPath(ref device);

            var info = new FileInfo(connectionFileFullPath);
            if (info.Exists && info.Length > 0)
            {
                return "data source=" + connectionFileFullPath;
            }

            return null;
        }




        public void RecoverFromDevice(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            RecoverFromIOSBackup(ref device, ref sender, runRecoveryAlgorithm);
        }

        /// <summary>
        /// Reads live rows first, then optionally adds recovered rows. Both the counts and the
        /// display limits depend on this order.
        /// </summary>
        public void RecoverFromIOSBackup(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            // Counters restart on every call, so each report reflects a single run.
            this.retrieved = 0;
            this.recovered = 0;
            // These resolve the container singletons, so items added here appear in the displayed
            // list.
            ICalendarsListViewModel model = ServiceLocator.Current.GetInstance<ICalendarsListViewModel>();
            ICalendarsButtonView button = ServiceLocator.Current.GetInstance<ICalendarsButtonView>();
            // Captured by the dispatcher callbacks, so EnableButton runs at most once per run, on
            // the first row delivered.
            Boolean buttonEnabled = false;

            var connectionString = ConnectionString(device);
            if (connectionString == null)
            {
                // With no usable database the button is disabled and the method returns before any
                // query or report entry.
                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    button.DisableButtonNoData();

                }));

                return;
            }

            using (var regularConnection = new SQLiteConnection(connectionString))
            {
                regularConnection.Open();

                using (var regularCommand = new SQLiteCommand(regularConnection))
                {
                    var regularReaderCommand=string.Empty;
                    // iOS 4 and earlier store events in an Event table without coordinates. Later
                    // versions use CalendarItem joined to Location, so a missing location still
                    // yields the row.
                    if (device.IosMajorProductVersion <= 4)
                    {
                        regularReaderCommand =
                            "SELECT " +
                            "Event.location AS LocationTitle, " +
                            "Event.description, " +
                            "Event.summary, " +
                            "Event.start_date as ORIGINAL_START_DATE, " +

                            "datetime(Event.start_date + 978307200, 'unixepoch','localtime') AS START_DATE, " +
                            "datetime(Event.end_date + 978307200, 'unixepoch','localtime') AS END_DATE, " +
                            "Event.start_tz, " +
                            "Event.all_day " +
                            "FROM Event";
                      
                    }
                    else
                    {
                        regularReaderCommand =
                            "SELECT " +
                            "CalendarItem.description, " +
                            "CalendarItem.summary, " +
                            "CalendarItem.start_date as ORIGINAL_START_DATE, " +
                            "datetime(CalendarItem.start_date + 978307200, 'unixepoch','localtime') AS START_DATE, " +
                            "datetime(CalendarItem.end_date + 978307200, 'unixepoch','localtime') AS END_DATE, " +
                            "CalendarItem.start_tz, " +
                            "CalendarItem.all_day, " +
                            "CalendarItem.priority, " +
                            "Location.title AS LocationTitle, " +
                            "Location.latitude, " +
                            "Location.longitude " +
                            "FROM CalendarItem LEFT OUTER JOIN Location ON CalendarItem.location_id = Location.ROWID";
                    }
                    
                    regularCommand.CommandText = regularReaderCommand;
                    regularCommand.Prepare();

                    using (var regularReader = regularCommand.ExecuteReader())
                    {
                        // IDs count up from 1 in read order and only within this run.
                        var index = 1;
                        while (regularReader.Read())
                        {
                            // Cancellation stops reading further rows but keeps those already
                            // added.
                            if (sender.CancellationPending)
                                break;

                            Appointment appointment = new Appointment
                            {
                                AppointmentID = index++,
                                Subject = regularReader.GetStringOrHyphen("summary"),
                                Description = regularReader.GetStringOrEmpty("description"),
                                Summary = regularReader.GetStringOrHyphen("summary"),
                                StartTimeZone = regularReader.GetStringOrEmpty("start_tz"),
                                AllDay = regularReader.GetBoolean("all_day"),
                                Details = regularReader.GetStringOrEmpty("description"),
                                OriginalStartDate = regularReader["ORIGINAL_START_DATE"].ToString(),
                                LocationTitle = regularReader.GetStringOrEmpty("LocationTitle"),
                                Location = regularReader.GetStringOrEmpty("LocationTitle")
                            };
                            // Only the newer query selects latitude and longitude, so these reads
                            // are limited to iOS 5 and later.
                            if (device.IosMajorProductVersion > 4)
                            {
                                // The columns are REAL: read as double, kept as whole degrees.
                                appointment.LocationLatitude = (long?)regularReader.GetDoubleOrNull("latitude");
                                appointment.LocationLongitude = (long?)regularReader.GetDoubleOrNull("longitude");
                            }
                            

                            var startTime = regularReader.GetDateTimeOrNull("START_DATE");
                            if (startTime != null)
                            {
                                // A start in year 1604 marks the entry as a birthday event.
                                if (startTime.Value.Year == 1604)
                                    appointment.BirthDayEvent = true;
                            }
                            appointment.StartTime = startTime;
                            var endTime = regularReader.GetDateTimeOrNull("END_DATE");
                            appointment.EndTime = endTime;

                            regionsService.CurrentDispatcher.Invoke(new Action(() =>
                            {
                                // In any mode other than Full, only the first 20 rows are shown,
                                // but retrieved keeps counting. With 25 rows in Limited mode, 20
                                // are shown and retrieved ends at 25.
                                if (this.deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Full) || this.retrieved < 20)
                                {
                                    model.CalendarItems.Add(appointment);
                                }

                                this.retrieved++;
                                
                                if (!buttonEnabled)
                                {
                                    button.EnableButton();
                                    buttonEnabled = true;
                                }
                            }));

                            // The first appointment read becomes the selection if nothing is
                            // selected yet.
                            if (model.SelectedCalendarItem == null)
                                model.SelectedCalendarItem = appointment;

                        }
                    }
                }
            }

            // When runRecoveryAlgorithm is false the method ends after the live rows, with no
            // empty-list check and no report entry.
            if (runRecoveryAlgorithm)
            {
                // The same version split as the query above chooses which recovery helper matches
                // the schema.
                if (device.IosMajorProductVersion > 4)
                {
                    recoveryAppointments.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
                    recoveredFiltered = recoveryAppointments.RecoveredFiltered;
                }
                else
                {
                    recoveryAppointmentsIOS4.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
                    recoveredFiltered = recoveryAppointmentsIOS4.RecoveredFiltered;
                }
                
                foreach (var recoveryAppointment in recoveredFiltered)
                {
                    // Cancellation stops adding recovered entries; entries already inserted
                    // remain.
                    if (sender.CancellationPending)
                        break;

                    regionsService.CurrentDispatcher.Invoke(new Action(() =>
                    {
                        // Outside Full mode only the first 5 recovered entries are shown. Each is
                        // inserted at index 0, so recovered entries sit above live rows in reverse
                        // recovery order.
                        if (this.deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Full) || this.recovered < 5)
                        {
                            model.CalendarItems.Insert(0, recoveryAppointment);
                        }
                        this.recovered++;

                        if (!buttonEnabled)
                        {
                            button.EnableButton();
                            buttonEnabled = true;
                        }
                    }));
                }


                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    // Disables the button when neither live nor recovered rows produced any items.
                    if (model.CalendarItems.Count == 0)
                    {
                        button.DisableButtonNoData();
                    }

                    ICalendarsListView calendarsListView = ServiceLocator.Current.GetInstance<ICalendarsListView>();
                    int displayedRecoveredCount=0;
                    int displayedRetrievedCount=0;

                    // In Limited mode the displayed counts are capped at min(retrieved, 20) and
                    // min(recovered, 5). For example, 30 retrieved and 3 recovered give 20 and 3.
                    // A mode that is neither Limited nor Full leaves both at 0.
                    if (this.deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Limited))
                    {
                        if (this.retrieved < 20)
                        {
                            displayedRetrievedCount = this.retrieved;

                            if (this.recovered >= 5)
                            {
                                displayedRecoveredCount = 5;
                            }
                            else
                            {
                                displayedRecoveredCount = this.recovered;
                            }
                        }
                        else
                        {
                            displayedRetrievedCount = 20;

                            if (this.recovered >= 5)
                            {
                                displayedRecoveredCount = 5;
                            }
                            else
                            {
                                displayedRecoveredCount = this.recovered;
                            }
                        }

                        calendarsListView.SetLicenseTextVariables(displayedRecoveredCount, this.recovered, displayedRetrievedCount, this.retrieved);
                        calendarsListView.SetLicenseText(false);
                        calendarsListView.SetVisibilityLicenseText(true);
                    }
                    else if (this.deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Full))
                    {
                        displayedRecoveredCount = this.recovered;
                        displayedRetrievedCount = this.retrieved;

                        calendarsListView.SetVisibilityLicenseText(false);
                    }

                    // Adds this module's entry, with OrderIndex 5, to the scan report, carrying
                    // both total and displayed counts.
                    IScanReportDialogWindowViewModel scanReportModel = (IScanReportDialogWindowViewModel)ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();
                    scanReportModel.ReportInfos.Add(new ReportInfo
                                                        {
                                                        OrderIndex = 5,
                                                        ModuleName = "Calendar",
                                                        RetrievedCount = this.retrieved, 
                                                        DisplayedRetrievedCount = displayedRetrievedCount,
                                                        RecoveredCount = this.recovered,
                                                        DisplayedRecoveredCount = displayedRecoveredCount
                                                    });

                }));



            }

        }

        /// <summary>
        /// Order index returned as a string value.
        /// </summary>
        public String ModuleOrderIndex()
        {
            return "400";
        }

        public RecoveryGroup RecoveryGroup()
        {
            return Infrastructure.Services.RecoveryGroup.Applications;
        }

        /// <summary>
        /// Clears both the items and the selection, so the next run's first row becomes the
        /// selection again.
        /// </summary>
        public void ClearViewModel()
        {
            var model = ServiceLocator.Current.GetInstance<ICalendarsListViewModel>();
            model.CalendarItems.Clear();
            model.SelectedCalendarItem = null;
        }


        /// <summary>
        /// Only one file is listed; ConnectionFileFullPath relies on index 0.
        /// </summary>
        public String[] SourceFilesName(ref IDeviceInfo device)
        {
            return new String[]{CalendarsSqliteDbName};
        }



        #endregion
    }
}
