/*
 * Reads notes from an iOS backup's notes SQLite database into the shared list view model and, when
 * asked, merges in deleted notes and bodies carved by two recovery helpers. RecoverFromIOSBackup
 * drives a scan: it reads live rows, pairs carved notes with carved bodies, turns leftover bodies
 * into notes and inserts those not already listed. Model and button changes go through the region
 * service's dispatcher, and the retrieved and recovered counters set there feed the license text
 * and the report entry added at the end. ClearViewModel empties the list between scans.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.Notes;
using IPhoneRecovery.Models.Recovery;
using IPhoneRecovery.Models.ReportInfo;
using IPhoneRecovery.NotesModule.NotesButton;
using IPhoneRecovery.NotesModule.NotesList;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Events;


namespace IPhoneRecovery.NotesModule.Services    
{
    /// <summary>
    /// The module registers this class as a single container-held instance, so the recovery helpers
    /// and counters below belong to that one instance.
    /// </summary>
    public class NotesService : INotesService, IRecoveryModule
    {
        /// <summary>
        /// The notes database read for live and deleted notes (the iOS 9 NoteStoreSqliteDbName is
        /// read too). It is joined to the device's backup location to find the database.
        /// </summary>
        private const string NotesIOS641SqliteDbName = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";
        private readonly IEventAggregator eventAggregator;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IRegionsService regionsService;
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;
        /// <summary>
        /// The iOS 9 notes database. Deleted note bodies are carved from it when the backup has it.
        /// </summary>
        private const string NoteStoreSqliteDbName = "4f98687d8ab0d6d1a371110e6b7300f6e465bef2";
        /// <summary>
        /// Both helpers are created once, and their RecoveredFiltered lists are read and changed by
        /// the merge steps in RecoverFromIOSBackup.
        /// </summary>
        private NoteBodiesIOS9SQLiteRecovery recoveryNoteBodies = new NoteBodiesIOS9SQLiteRecovery();
        private NotesSQLiteRecovery recoveryNotes = new NotesSQLiteRecovery();
        /// <summary>
        /// Counts every recovered note that is not already listed, including those past the display
        /// limit of 5, so the report can show the total. Each scan starts it again at 0.
        /// </summary>
        private int recovered = 0;    //for non-Premium mode it is 5, for Premium - any number
        /// <summary>
        /// Counts every row read, including those past the display limit of 20. It is reset like
        /// recovered.
        /// </summary>
        private int retrieved = 0;        //for non-Premium mode it is 20, for Premium - any number


        public NotesService(IEventAggregator eventAggregator, 
                            IApplicationConfigurationLoader applicationConfigurationLoader, 
                            IApplicationSettings applicationSettings, 
                            IRegionsService regionsService,
                            IDeviceLicenseManagementService deviceLicenseManagementService)
        {
            this.eventAggregator = eventAggregator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.regionsService = regionsService;
            this.deviceLicenseManagementService = deviceLicenseManagementService;

            // The configuration's registry sub key is the prefix of both logo file names, so each
            // configuration looks for its own pair of images in the module's Resources folder.
            string configuration = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;
            string iOS7ModuleLogoUri = "/IPhoneRecovery.NotesModule;component/Resources/" + configuration + "_NOTES_small.png";
            new BitmapImage(new Uri(iOS7ModuleLogoUri, UriKind.Relative));
            string iOS7ModuleLogoGreyUri = "/IPhoneRecovery.NotesModule;component/Resources/" + configuration + "_NOTES_white_small.png";
            new BitmapImage(new Uri(iOS7ModuleLogoGreyUri, UriKind.Relative));
        }

        /// <summary>
        /// SourceFilesName returns a single name, so index 0 is the notes database, joined onto the
        /// device's backup folder.
        /// </summary>
        public string ConnectionFileFullPath(ref IDeviceInfo device)
        {
            return Path.Combine(device.BackupLocation, SourceFilesName(ref device)[0]);
        }

        /// <summary>
        /// Returns a connection string only when the file exists and is not empty; null makes
        /// RecoverFromIOSBackup stop before reading anything.
        /// </summary>
        public string ConnectionString(IDeviceInfo device)
        {
            string connectionCalendarSqliteDataBase = ConnectionFileFullPath(ref device);

            FileInfo fileInfo = new FileInfo(connectionCalendarSqliteDataBase);

            if (fileInfo.Exists && fileInfo.Length > 0)
                return "data source=" + connectionCalendarSqliteDataBase;

            return null;
        }

        public void RecoverFromDevice(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            RecoverFromIOSBackup(ref device, ref sender, runRecoveryAlgorithm);
        }

        public void RecoverFromIOSBackup(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            INotesListViewModel model = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<INotesListViewModel>();
            INotesButtonView button = (INotesButtonView)Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<INotesButtonView>();
            // Keeps EnableButton to one call per scan, made at the first note read or recovered.
            bool buttonEnabled = false;
            retrieved = 0;
            recovered = 0;

            string connectionNotesSqliteDataBase = ConnectionString(device);

            // With no usable database the button is disabled and the method returns before any
            // recovery step or report entry.
            if (connectionNotesSqliteDataBase == null)
            {                
                regionsService.CurrentDispatcher.Invoke(() => button.DisableButtonNoData());
                return;
            }

            var connection = new SQLiteConnection(connectionNotesSqliteDataBase);

            // The finally block disposes the connection even when opening, preparing or reading
            // throws.
            try
            {
                connection.Open();

                using (var command = new SQLiteCommand(connection))
                {
                    // The inner join leaves out notes whose ZBODY matches no body row. The stored
                    // dates are shifted by a fixed offset into Unix seconds, which DATETIME with
                    // 'unixepoch' and 'localtime' formats as local date-time text.
                    command.CommandText = @"SELECT 
                                                DATETIME(ZNOTE.ZCREATIONDATE + 978307200, 'unixepoch', 'localtime') AS DATETIME_ZCREATIONDATE, 
                                                DATETIME(ZNOTE.ZMODIFICATIONDATE + 978307200, 'unixepoch', 'localtime') AS DATETIME_ZMODIFICATIONDATE, 
                                                ZNOTE.ZTITLE, 
                                                ZNOTE.ZSUMMARY, 
                                                ZNOTEBODY.ZCONTENT
                                            FROM ZNOTE
                                                INNER JOIN ZNOTEBODY
                                                ON ZNOTE.ZBODY = ZNOTEBODY.Z_PK";

                    command.Prepare();

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Cancelling stops reading rows, but the code after the reader still
                            // runs, including the report entry.
                            if (sender.CancellationPending)
                                break;

                            Note newNote = new Note
                            {
                                CreationDate = reader.GetStringOrEmpty("DATETIME_ZCREATIONDATE"),
                                ModificationDate = reader.GetStringOrEmpty("DATETIME_ZMODIFICATIONDATE"),
                                Title = reader.GetStringOrEmpty("ZTITLE"),
                                Summary = reader.GetStringOrEmpty("ZSUMMARY")
                            };
                            newNote.NoteBody = new NoteBody
                            {
                                Content = reader.GetStringOrEmpty("ZCONTENT")
                            };

                            // Only these four markups are replaced, in this order; other tags
                            // stay. For example "<div>a</div><div>b<br>c</div>" becomes "\na
                            // \nb\nc ".
                            string plain = newNote.NoteBody.Content.Replace("<div>", "\n").Replace("&nbsp;", " ").Replace("</div>", " ").Replace("<br>", "\n");
                            newNote.NoteBody.PlainContent = plain;

                            regionsService.CurrentDispatcher.Invoke(() =>
                            {
                                // Invoke waits for the UI thread, so rows arrive in read order.
                                // retrieved is tested before it is incremented, so outside
                                // PremiumFull rows 1 to 20 are added and later ones are only
                                // counted: 25 rows show 20 and leave retrieved at 25.
                                if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.PremiumFull) ||
                                    retrieved < 20)
                                    model.Notes.Add(newNote);
                                retrieved++;
                                if (!buttonEnabled)
                                {
                                    button.EnableButton();
                                    buttonEnabled = true;
                                }
                            });

                            // The first note read becomes the selection when nothing is selected
                            // yet.
                            if (model.SelectedNote == null)
                                model.SelectedNote = newNote;
                        }
                    }
                }
            }
            finally
            {
                connection.Dispose();
            }

            // The merge loops below run even when runRecoveryAlgorithm is false, and then use
            // whatever the two helpers already hold.
            if (runRecoveryAlgorithm)
            {
                string noteStore = Path.Combine(device.BackupLocation, NoteStoreSqliteDbName);
                if (File.Exists(noteStore))
                    recoveryNoteBodies.DoRecovery(noteStore, ref sender);
                recoveryNotes.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
            }            

            foreach (Note note in recoveryNotes.RecoveredFiltered)
            {
                if (sender.CancellationPending)
                    break;

                string noteTitle = note.Title;

                // A carved note without a body takes the first carved body whose content contains
                // its title; removing that body stops a second note from taking it and stops it
                // from becoming a note of its own below.
                if (note.NoteBody == null)
                {
                    NoteBody noteBody = recoveryNoteBodies.RecoveredFiltered.Find(n => n.Content.Contains(noteTitle));
                    if (noteBody != null)
                    {
                        note.NoteBody = noteBody;
                        recoveryNoteBodies.RecoveredFiltered.Remove(noteBody);
                    }
                }
            }

            // Bodies left unmatched become notes of their own. They are added to the notes list,
            // not to the list being enumerated, and leave the bodies so a later pass does not add
            // them again.
            foreach (NoteBody noteBody in recoveryNoteBodies.RecoveredFiltered.ToList())
            {
                if (sender.CancellationPending)
                    break;
                
                recoveryNotes.RecoveredFiltered.Add(noteBody.ParseContentToGetNote());
                // Removing here is allowed because the loop walks a ToList copy; changing a
                // List<T> while enumerating it directly throws InvalidOperationException.
                recoveryNoteBodies.RecoveredFiltered.Remove(noteBody);
            }
                
            
            foreach (Note note in recoveryNotes.RecoveredFiltered)
            {
                if (sender.CancellationPending)
                    break;

                bool exists = false;
                // A recovered note counts as new unless Equals matches a note already in
                // model.Notes, including ones inserted earlier in this loop.
                foreach (Note n in model.Notes)
                {
                    if (n.Equals(note))
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                    regionsService.CurrentDispatcher.Invoke(() =>
                    {
                        // Same pattern as for live rows, with a limit of 5: new notes go to the
                        // front of the list, and outside PremiumFull 7 new notes show 5 and leave
                        // recovered at 7.
                        if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.PremiumFull) ||
                            recovered < 5)
                            model.Notes.Insert(0, note);
                        recovered++;
                        if (!buttonEnabled)
                        {
                            button.EnableButton();
                            buttonEnabled = true;
                        }
                    });
            }

            // Runs once at the end, even after cancellation: disables the button when the list is
            // empty, sets the license text and adds the Notes report entry.
            regionsService.CurrentDispatcher.Invoke(() =>
            {
                if (model.Notes.Count == 0)
                    button.DisableButtonNoData();

                INotesListView notesListView = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<INotesListView>();
                int recoveredLocal = 0;
                int retrievedLocal = 0;
                // Both inner branches come to retrievedLocal = min(retrieved, 20) and
                // recoveredLocal = min(recovered, 5); retrieved 25 and recovered 3 give 20 and 3.
                if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.NonPremium))
                {
                    if (retrieved < 20)
                    {
                        retrievedLocal = retrieved;
                        if (recovered >= 5)
                        {
                            //full
                            recoveredLocal = 5;
                        }
                        else
                        {
                            //part
                            recoveredLocal = recovered;
                        }
                    }
                    else
                    {
                        //full
                        retrievedLocal = 20;
                        if (recovered >= 5)
                        {
                            //full
                            recoveredLocal = 5;
                        }
                        else
                        {
                            //part
                            recoveredLocal = recovered;
                        }
                    }
                    notesListView.SetLicenseTextVariables(recoveredLocal, recovered, retrievedLocal, retrieved);
                    notesListView.SetLicenseText(false);
                    notesListView.SetVisibilityLicenseText(true);
                }
                else if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.PremiumFull))
                {
                    recoveredLocal = recovered;
                    retrievedLocal = retrieved;
                    notesListView.SetVisibilityLicenseText(false);
                }

                //report
                var win = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();
                // Totals and displayed counts are both recorded, so the report can show how many
                // the license held back.
                win.ReportInfos.Add(new ReportInfo
                {
                    OrderIndex = 6,
                    ModuleName = "Notes",
                    RetrievedCount = retrieved,
                    DisplayedRetrievedCount = retrievedLocal,
                    RecoveredCount = recovered,
                    DisplayedRecoveredCount = recoveredLocal
                });                
            });
        }

        public string ModuleOrderIndex()
        {
            return "500";
        }

        public RecoveryGroup RecoveryGroup()
        {
            return Infrastructure.Services.RecoveryGroup.SQLiteRecovery;
        }

        /// <summary>
        /// Empties the shared list and the selection. The counters are reset when a scan starts.
        /// </summary>
        public void ClearViewModel()
        {
            INotesListViewModel model = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<INotesListViewModel>();
            model.Notes.Clear();
            model.SelectedNote = null;
        }

        /// <summary>
        /// Only the notes database is listed; the iOS 9 store is opened by its own path inside
        /// RecoverFromIOSBackup.
        /// </summary>
        public string[] SourceFilesName(ref IDeviceInfo device)
        {
            return new[] { NotesIOS641SqliteDbName};
        }

        public void PopulateViewModel(LicenseMode licenseMode)
        {
            
        }

        public void Display(string customSortTypeString)
        {
        }
    }
}
