/*
 * Copies recovered data to a connected device as the last step of an export. StartExport starts a
 * BackgroundWorker whose Export_DoWork builds a time-stamped local folder and a matching folder on
 * the device, reads the user's export choice from the third page on the UI thread, and then calls
 * one Export* method per data kind. Each Export* method copies its list on the dispatcher,
 * converts the items to a DTO, writes an indented JSON file locally and pushes that file to the
 * device through the native CopyAppFile call. Progress goes back to the UI through
 * Export_ProgressChanged, and Export_DoComplete handles the result. CancelButton_Click asks the
 * worker to stop between kinds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.CalendarsModule.CalendarsList;
using IPhoneRecovery.CallHistoryModule.CalendarsList;
using IPhoneRecovery.CallHistoryModule.CallHistoryList;
using IPhoneRecovery.ContactsModule.ContactsList;
using IPhoneRecovery.Infrastructure.ExportServer;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models.Calendar;
using IPhoneRecovery.Models.CallHistory;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Models.Messages;
using IPhoneRecovery.Models.Notes;
using IPhoneRecovery.MessagesModule.MessagesList;
using IPhoneRecovery.NotesModule.NotesList;
using IPhoneRecovery.WhatsAppModule.WhatsAppList;
using Microsoft.Practices.ServiceLocation;
using Newtonsoft.Json;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for FourthExportToDeviceView.xaml
    /// </summary>
    public partial class FourthExportToDeviceView : UserControl, IFourthExportToDeviceView
    {
        /// <summary>
        /// Identifier of the app on the device whose container receives the files; it is passed as
        /// appid to both native calls.
        /// </summary>
        private const string AppId = ExportToConnectedDeviceProvider.ExportAppId;

        /// <summary>
        /// Captured from this control in StartExport so the worker thread can dispatch UI reads and
        /// model updates; it is null until StartExport has run.
        /// </summary>
        public Dispatcher CurrentDispatcher { get; set; }
        /// <summary>
        /// Replaced by a new worker on every StartExport call, so CancelButton_Click always targets
        /// the most recent run.
        /// </summary>
        public BackgroundWorker ExportBackgroundWorker { get; set; }

        private readonly IExportToDeviceMainWindow exportToDeviceMainWindow;
        private readonly IChangeSkinManager changeSkinManager;

        /// <summary>
        /// Copies the local file origFile to the path appFile inside the container of app appid on
        /// the device udid. Strings are marshalled as ANSI with the cdecl convention. Callers here
        /// read a return of 0 as success; any other value only produces a debug message.
        /// </summary>
        [DllImport("libimobiledevice.dll", EntryPoint = "CopyAppFile", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 CopyAppFile(string origFile, string appFile, string udid, string appid);

        /// <summary>
        /// Creates a folder, given as a path inside the app container, on the device udid; as with
        /// CopyAppFile, a return of 0 is read as success.
        /// </summary>
        [DllImport("libimobiledevice.dll", EntryPoint = "CreateAppFolder", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 CreateAppFolder(string folder, string udid, string appid);

        public FourthExportToDeviceView(IChangeSkinManager changeSkinManager, IExportToDeviceMainWindow exportToDeviceMainWindow)
        {
            // Assigned before InitializeComponent because FourthExportToDeviceView_OnInitialized
            // uses it, and that handler can run while the XAML is being loaded.
            this.changeSkinManager = changeSkinManager;

            InitializeComponent();

            this.exportToDeviceMainWindow = exportToDeviceMainWindow;
        }

        public IFourthExportToDeviceViewModel Model
        {
            // The as cast yields null when DataContext holds any other type, so Model is null
            // until a view model is assigned.
            get { return this.DataContext as IFourthExportToDeviceViewModel; }
            set { this.DataContext = value; }
        }

        public void StartExport()
        {
            // Must be set before RunWorkerAsync, because Export_DoWork and Export_ProgressChanged
            // both dispatch through it.
            CurrentDispatcher = this.Dispatcher;

            ExportBackgroundWorker = new BackgroundWorker();
            // Cancellation support is needed by CancelButton_Click, and progress reporting is
            // needed by the ReportProgress calls in Export_DoWork; without these flags both calls
            // throw.
            ExportBackgroundWorker.WorkerSupportsCancellation = true;
            ExportBackgroundWorker.WorkerReportsProgress = true;
            ExportBackgroundWorker.DoWork += Export_DoWork;
            ExportBackgroundWorker.RunWorkerCompleted += Export_DoComplete;
            ExportBackgroundWorker.ProgressChanged += Export_ProgressChanged;
            // Returns at once; the export then runs on a thread-pool thread while this control
            // stays responsive.
            ExportBackgroundWorker.RunWorkerAsync();
        }

        #region Export logic

        private void Export_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Routes the update through the dispatcher captured in StartExport, so
            // Model.Percentage is always set on the UI thread.
            this.CurrentDispatcher.Invoke(new Action(() =>
            {
                Model.Percentage = e.ProgressPercentage;
            }));
        }

        /// <summary>
        /// This runs once DoWork returns or throws. When DoWork threw, the error is shown and the
        /// lists keep their ticks; otherwise the completed page is shown and every list is
        /// unticked.
        /// </summary>
        private void Export_DoComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only Error is tested here, so a cancelled run also goes on to the completed page and
            // the unticking below.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                return;
            }

            exportToDeviceMainWindow.ShowPageAccordingToState(ExportToDeviceGuiOperationState.ExportCompleted);

            // Remove all ticks in all listviews
            IMessagesListView messagesListView = ServiceLocator.Current.GetInstance<IMessagesListView>();
            // Every kind's list is unticked, including kinds that a current-tab run did not
            // export.
            messagesListView.UncheckAll();
            IWhatsAppListView whatsAppsListView = ServiceLocator.Current.GetInstance<IWhatsAppListView>();
            whatsAppsListView.UncheckAll();
            INotesListView notesListView = ServiceLocator.Current.GetInstance<INotesListView>();
            notesListView.UncheckAll();
            ICalendarsListView calendarsListView = ServiceLocator.Current.GetInstance<ICalendarsListView>();
            calendarsListView.UncheckAll();
            ICallHistoryListView callHistoryListView = ServiceLocator.Current.GetInstance<ICallHistoryListView>();
            callHistoryListView.UncheckAll();
            IContactsListView contactsListView = ServiceLocator.Current.GetInstance<IContactsListView>();
            contactsListView.UncheckAll();
        }

        /// <summary>
        /// Runs on the worker thread. Any exception it lets out is handed by the worker to
        /// Export_DoComplete as e.Error.
        /// </summary>
        private void Export_DoWork(object sender, DoWorkEventArgs e)
        {
            // The sender is the worker created in StartExport; it is used both to report progress
            // and to poll CancellationPending.
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                IThirdExportToDeviceView thirdExportToDeviceView = null;

                // The lookup is done inside a dispatcher call so it runs on the UI thread. Invoke
                // waits for the call to finish, so the captured variable is filled before it is
                // read below.
                CurrentDispatcher.Invoke(new Action(() =>
                {
                    thirdExportToDeviceView = ServiceLocator.Current.GetInstance<IThirdExportToDeviceView>();
                }));

                // Define folders
                string exportDirectory
                    = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                IRegionsService regionsService
                    = ServiceLocator.Current.GetInstance<IRegionsService>();

                // Device identifier that both native calls receive as udid; every file of this run
                // goes to this device.
                string connectedDeviceId = ServiceLocator.Current.GetInstance<IExportToConnectedDeviceProvider>().TargetDeviceInfo.DeviceId;

                var deviceLicenseManagementService = ServiceLocator.Current.GetInstance<IDeviceLicenseManagementService>();
                string currentDeviceName = deviceLicenseManagementService.CurrentDeviceInfo.DisplayName;
                // Falls back to DeviceName when DisplayName is null or empty, so the folder names
                // below use whichever of the two is set.
                if (string.IsNullOrEmpty(deviceLicenseManagementService.CurrentDeviceInfo.DisplayName))
                {
                    currentDeviceName = deviceLicenseManagementService.CurrentDeviceInfo.DeviceName;
                }

                DateTime now = DateTime.Now;
                // For a display name Phone this gives Phone_S_ followed by the day-month-year and
                // the HH:mm:ss time of this local clock reading.
                string deviceNameDateTime = currentDeviceName + "_S_" + now.ToString("dd-MM-yyyy HH:mm:ss");

                // Colons are not allowed in Windows folder names, so a time of 14:07:09 becomes
                // 14.07.09.
                deviceNameDateTime = deviceNameDateTime.Replace(':', '.');
                // The local tree is the Personal folder, a fixed application folder, and then this
                // device-and-time folder. CreateDirectory creates any missing levels and returns
                // the folder unchanged if it already exists.
                exportDirectory = System.IO.Path.Combine(exportDirectory, System.IO.Path.Combine("SmartphoneRecovery PRO", deviceNameDateTime));
                DirectoryInfo exportDirectoryInfo = Directory.CreateDirectory(exportDirectory);

                // Curly apostrophes and double quotes become plain apostrophes; for example,
                // Office "A" becomes Office 'A'. The cleaned name is used only in the device-side
                // path.
                string displayName2 = currentDeviceName.Replace("’", "'").Replace("\"", "'");
                string deviceFolder = deviceLicenseManagementService.CurrentDeviceInfo.DeviceId + "#" + displayName2;
                // Whole seconds since the Unix epoch in UTC. Each run gets its own device folder
                // unless two runs start within the same second.
                int timestamp = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                // Example result: Documents/<DeviceId>#Office 'A'/<seconds>. Every Export* method
                // copies its file straight into this folder.
                string exportFolder = "Documents/" + deviceFolder + "/" + timestamp.ToString();
                // Creates the device folder before any copy. The result is only logged, and the
                // export continues even when it is non-zero.
                uint resultCreateAppFolder = CreateAppFolder(exportFolder, connectedDeviceId, AppId);

                if (resultCreateAppFolder == 0)
                {
                    Debug.WriteLine("Success - folder");
                }
                else
                {
                    Debug.WriteLine("Error - folder");
                }

                // Both flags start false. If the third page sets neither option, no branch below
                // runs: nothing is exported and no progress is reported, yet Export_DoComplete
                // still shows the completed page.
                bool exportAllOrTickedOnly = false;
                bool exportCurrentTab = false;
                // The option flags are read on the UI thread, where the third page lives.
                CurrentDispatcher.Invoke(new Action(() =>
                {
                    exportAllOrTickedOnly = thirdExportToDeviceView.ExportAllData
                        || thirdExportToDeviceView.ExportOnlyTicked;

                    exportCurrentTab = thirdExportToDeviceView.ExportCurrentTab;
                }));
                // "All" and "ticked only" both visit every category. Each Export* method decides
                // for itself between ConvertAll and ConvertAllChecked.
                // Each kind exported moves the bar by a sixth; the Cancel button stops the export
                // before the next kind.
                Func<int, bool> exportedKinds = kinds =>
                {
                    // Integer division gives 16, 33, 50, 66, 83 and 100 for kinds 1 to 6.
                    worker.ReportProgress(kinds * 100 / 6);
                    // Assigning e.Cancel makes the completed event report Cancelled for this run.
                    // The same value is returned so the caller can return early.
                    return e.Cancel = worker.CancellationPending;
                };
                // Kinds run in the order messages, WhatsApp, contacts, call history, calendar,
                // notes. After a cancel, the files of the kinds already done stay both locally and
                // on the device.
                if (exportAllOrTickedOnly)
                {
                    ExportMessages(exportDirectoryInfo, exportFolder, connectedDeviceId);
                    if (exportedKinds(1)) return;
                    ExportWhatsappMessages(exportDirectoryInfo, exportFolder, connectedDeviceId);
                    if (exportedKinds(2)) return;
                    ExportContacts(exportDirectoryInfo, exportFolder, connectedDeviceId);
                    if (exportedKinds(3)) return;
                    ExportCallHistory(exportDirectoryInfo, exportFolder, connectedDeviceId);
                    if (exportedKinds(4)) return;
                    ExportCalendar(exportDirectoryInfo, exportFolder, connectedDeviceId);
                    if (exportedKinds(5)) return;
                    ExportNotes(exportDirectoryInfo, exportFolder, connectedDeviceId);
                    // Nothing follows, so the return value is ignored. The call still reports 100
                    // and sets e.Cancel if a cancel arrived while notes were being exported.
                    exportedKinds(6);
                }
                else if (exportCurrentTab)
                {
                    // In current-tab mode only the kind behind the list view active in the main
                    // window is exported.
                    IApplicationCore applicationCore = ServiceLocator.Current.GetInstance<IApplicationCore>();
                    IListView currentListView = applicationCore.ActivatedListView;

                    if (currentListView != null)
                    {
                        // Types are compared for exact equality, so the active view must be one of
                        // these six classes itself for any kind to be exported.
                        Type activatedListType = currentListView.GetType();
                        if (activatedListType.Equals(typeof(MessagesListView)))
                        {
                            ExportMessages(exportDirectoryInfo, exportFolder, connectedDeviceId);
                        }
                        else if (activatedListType.Equals(typeof(WhatsAppListView)))
                        {
                            ExportWhatsappMessages(exportDirectoryInfo, exportFolder, connectedDeviceId);
                        }
                        else if (activatedListType.Equals(typeof(CallHistoryListView)))
                        {
                            ExportCallHistory(exportDirectoryInfo, exportFolder, connectedDeviceId);
                        }
                        else if (activatedListType.Equals(typeof(NotesListView)))
                        {
                            ExportNotes(exportDirectoryInfo, exportFolder, connectedDeviceId);
                        }
                        else if (activatedListType.Equals(typeof(CalendarsListView)))
                        {
                            ExportCalendar(exportDirectoryInfo, exportFolder, connectedDeviceId);
                        }
                        else if (activatedListType.Equals(typeof(ContactsListView)))
                        {
                            ExportContacts(exportDirectoryInfo, exportFolder, connectedDeviceId);
                        }
                    }

                    // Reports 100 even when no list is active or no type matched. This path never
                    // checks for cancellation.
                    worker.ReportProgress(100);
                }
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace; the worker then passes the
                // exception to Export_DoComplete.
                throw;
            }
        }

        /// <summary>
        /// Writes messages.json into a Messages subfolder of the local export folder and copies it
        /// into exportFolder on the device. The other five Export* methods follow the same steps,
        /// each with its own list view model, converter, subfolder and file name.
        /// </summary>
        public void ExportMessages(DirectoryInfo exportDirectoryInfo,
            string exportFolder, string connectedDeviceId)
        {
            // These services are resolved on the calling worker thread; only reading the bound
            // collection is dispatched.
            IMessagesListViewModel messagesListViewModel
                = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();

            IRegionsService regionsService
                = ServiceLocator.Current.GetInstance<IRegionsService>();

            IThirdExportToDeviceView thirdExportToDeviceView
                = ServiceLocator.Current.GetInstance<IThirdExportToDeviceView>();

            var exportToServerService = ServiceLocator.Current.GetInstance<IExportToServerService>();

            string messagesExportDirectory = System.IO.Path.Combine(exportDirectoryInfo.FullName, "Messages");
            // CreateDirectory also returns a folder that already exists, so a rerun into the same
            // folder proceeds normally.
            DirectoryInfo messagesExportDirectoryInfo = Directory.CreateDirectory(messagesExportDirectory);

            if (messagesExportDirectoryInfo.Exists)
            {
                List<ConversationContact> conversationContacts = null;
                // ToList runs on the UI dispatcher and copies the bound collection into a new
                // list, so later changes to the collection do not affect the conversion.
                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    conversationContacts = messagesListViewModel.ConversationContacts.ToList();
                }));

                string messagesJson = System.IO.Path.Combine(messagesExportDirectoryInfo.FullName, "messages.json");

                MessagesDTO messagesDto = null;

                // Ticked-only is tested first: when it is set, only checked items are converted,
                // whatever the other flags hold.
                if (thirdExportToDeviceView.ExportOnlyTicked)
                {
                    messagesDto = MessagesDTOConverter.ConvertAllChecked(conversationContacts);
                }
                else if (thirdExportToDeviceView.ExportAllData || thirdExportToDeviceView.ExportCurrentTab)
                {
                    messagesDto = MessagesDTOConverter.ConvertAll(conversationContacts);
                }
                // Should do this only when we are really going to export something
                if (messagesDto.Conversations.Count > 0)
                {
                    Newtonsoft.Json.JsonSerializer serializerMessages = new Newtonsoft.Json.JsonSerializer();
                    // FileMode.Create replaces any earlier messages.json here. The three usings
                    // close writer, stream writer and file in turn, so the JSON is flushed to disk
                    // before the file is checked and copied.
                    using (var fileStream = File.Open(messagesJson, FileMode.Create))
                    using (var streamWriter = new StreamWriter(fileStream))
                    using (JsonWriter writer = new JsonTextWriter(streamWriter))
                    {
                        writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                        serializerMessages.Serialize(writer, messagesDto);
                    }

                    FileInfo messagesJsonFileInfo = new FileInfo(messagesJson);
                    if (messagesJsonFileInfo.Exists)
                    {
                        // The device path has no Messages level; it is exportFolder, then a slash,
                        // then the file name. Each kind therefore relies on its distinct file name
                        // so that no kind overwrites another on the device.
                        UInt32 resultCopyApp = CopyAppFile(messagesJsonFileInfo.FullName, exportFolder + "/" + messagesJsonFileInfo.Name, connectedDeviceId, AppId);

                        // A non-zero result goes only to debug output. The method returns normally
                        // and Export_DoWork moves on to the next kind.
                        if (resultCopyApp == 0)
                        {
                            Debug.WriteLine("Success - export file messages.json");
                        }
                        else
                        {
                            Debug.WriteLine("Error - file");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows ExportMessages step for step for WhatsApp conversations, writing whatsapp.json
        /// under a Whatsapp subfolder. The result reuses the MessagesDTO type.
        /// </summary>
        public void ExportWhatsappMessages(DirectoryInfo exportDirectoryInfo,
            string exportFolder, string connectedDeviceId)
        {
            IWhatsAppListViewModel whatsAppListViewModel
                = ServiceLocator.Current.GetInstance<IWhatsAppListViewModel>();

            IRegionsService regionsService
                = ServiceLocator.Current.GetInstance<IRegionsService>();

            IThirdExportToDeviceView thirdExportToDeviceView
                = ServiceLocator.Current.GetInstance<IThirdExportToDeviceView>();

            var exportToServerService = ServiceLocator.Current.GetInstance<IExportToServerService>();

            string whatsappExportDirectory = System.IO.Path.Combine(exportDirectoryInfo.FullName, "Whatsapp");
            DirectoryInfo whatsappExportDirectoryInfo = Directory.CreateDirectory(whatsappExportDirectory);

            if (whatsappExportDirectoryInfo.Exists)
            {
                List<Models.WhatsAppContact> conversationContacts = null;
                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    // The list holds WhatsAppContact items rather than ConversationContact items,
                    // which is why WhatsappMessagesDTOConverter is used below.
                    conversationContacts = whatsAppListViewModel.ConversationContacts.ToList();
                }));

                string whatsappJson = System.IO.Path.Combine(whatsappExportDirectoryInfo.FullName, "whatsapp.json");

                MessagesDTO whatsappDto = null;

                // As in ExportMessages, ticked-only wins over the other two options.
                if (thirdExportToDeviceView.ExportOnlyTicked)
                {
                    whatsappDto = WhatsappMessagesDTOConverter.ConvertAllChecked(conversationContacts);
                }
                else if (thirdExportToDeviceView.ExportAllData || thirdExportToDeviceView.ExportCurrentTab)
                {
                    whatsappDto = WhatsappMessagesDTOConverter.ConvertAll(conversationContacts);
                }
                // Should do this only when we are really going to export something
                if (whatsappDto.Conversations.Count > 0)
                {
                    Newtonsoft.Json.JsonSerializer serializerWhatsapp = new Newtonsoft.Json.JsonSerializer();
                    // Overwrites any whatsapp.json already in the Whatsapp subfolder; disposing
                    // the writer chain flushes it before the copy.
                    using (var fileStream = File.Open(whatsappJson, FileMode.Create))
                    using (var streamWriter = new StreamWriter(fileStream))
                    using (JsonWriter writer = new JsonTextWriter(streamWriter))
                    {
                        writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                        serializerWhatsapp.Serialize(writer, whatsappDto);
                    }

                    FileInfo whatsappJsonFileInfo = new FileInfo(whatsappJson);
                    if (whatsappJsonFileInfo.Exists)
                    {
                        // Lands next to messages.json in the same device folder; the different
                        // file name keeps the two apart.
                        UInt32 resultCopyApp = CopyAppFile(whatsappJsonFileInfo.FullName, exportFolder + "/" + whatsappJsonFileInfo.Name, connectedDeviceId, AppId);

                        if (resultCopyApp == 0)
                        {
                            Debug.WriteLine("Success - export file whatsapp.json");
                        }
                        else
                        {
                            Debug.WriteLine("Error - file");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports notes to notes.json under a Notes subfolder and then copies the file to the
        /// device, using the same steps as ExportMessages.
        /// </summary>
        public void ExportNotes(DirectoryInfo exportDirectoryInfo,
            string exportFolder, string connectedDeviceId)
        {
            INotesListViewModel notesListViewModel
                = ServiceLocator.Current.GetInstance<INotesListViewModel>();

            IRegionsService regionsService
                = ServiceLocator.Current.GetInstance<IRegionsService>();

            IThirdExportToDeviceView thirdExportToDeviceView
                = ServiceLocator.Current.GetInstance<IThirdExportToDeviceView>();

            var exportToServerService = ServiceLocator.Current.GetInstance<IExportToServerService>();

            string notesExportDirectory = System.IO.Path.Combine(exportDirectoryInfo.FullName, "Notes");
            DirectoryInfo notesExportDirectoryInfo = Directory.CreateDirectory(notesExportDirectory);

            if (notesExportDirectoryInfo.Exists)
            {
                List<Note> notes = null;
                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    // The notes list is copied on the UI dispatcher because the view model's
                    // collection belongs to the UI thread.
                    notes = notesListViewModel.Notes.ToList();
                }));

                string notesJson = System.IO.Path.Combine(notesExportDirectoryInfo.FullName, "notes.json");

                NotesDTO notesDto = null;

                if (thirdExportToDeviceView.ExportOnlyTicked)
                {
                    // Only checked notes are converted in ticked-only mode; the all-data and
                    // current-tab options both convert every note.
                    notesDto = NotesDTOConverter.ConvertAllChecked(notes);
                }
                else if (thirdExportToDeviceView.ExportAllData || thirdExportToDeviceView.ExportCurrentTab)
                {
                    notesDto = NotesDTOConverter.ConvertAll(notes);
                }
                // Should do this only when we are really going to export something
                if (notesDto.Notes.Count > 0)
                {
                    Newtonsoft.Json.JsonSerializer serializerNotes = new Newtonsoft.Json.JsonSerializer();
                    // FileMode.Create truncates an existing notes.json, so a rerun into the same
                    // local folder never leaves stale trailing text.
                    using (var fileStream = File.Open(notesJson, FileMode.Create))
                    using (var streamWriter = new StreamWriter(fileStream))
                    using (JsonWriter writer = new JsonTextWriter(streamWriter))
                    {
                        writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                        serializerNotes.Serialize(writer, notesDto);
                    }

                    FileInfo notesJsonFileInfo = new FileInfo(notesJson);
                    if (notesJsonFileInfo.Exists)
                    {
                        // Copied as exportFolder/notes.json; a failed copy is only logged.
                        UInt32 resultCopyApp = CopyAppFile(notesJsonFileInfo.FullName, exportFolder + "/" + notesJsonFileInfo.Name, connectedDeviceId, AppId);

                        if (resultCopyApp == 0)
                        {
                            Debug.WriteLine("Success - export file notes.json");
                        }
                        else
                        {
                            Debug.WriteLine("Error - file");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports calendar items to calendar.json under a Calendar subfolder and copies that file
        /// to the device, following the same pattern as the other Export* methods.
        /// </summary>
        public void ExportCalendar(DirectoryInfo exportDirectoryInfo,
            string exportFolder, string connectedDeviceId)
        {
            ICalendarsListViewModel calendarsListViewModel
                = ServiceLocator.Current.GetInstance<ICalendarsListViewModel>();

            IRegionsService regionsService
                = ServiceLocator.Current.GetInstance<IRegionsService>();

            IThirdExportToDeviceView thirdExportToDeviceView
                = ServiceLocator.Current.GetInstance<IThirdExportToDeviceView>();

            var exportToServerService = ServiceLocator.Current.GetInstance<IExportToServerService>();

            string calendarExportDirectory = System.IO.Path.Combine(exportDirectoryInfo.FullName, "Calendar");
            DirectoryInfo calendarExportDirectoryInfo = Directory.CreateDirectory(calendarExportDirectory);

            if (calendarExportDirectoryInfo.Exists)
            {
                List<Appointment> appointments = null;
                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    // CalendarItems is copied on the UI dispatcher so the converter works on a
                    // separate list.
                    appointments = calendarsListViewModel.CalendarItems.ToList();
                }));

                string calendarJson = System.IO.Path.Combine(calendarExportDirectoryInfo.FullName, "calendar.json");

                CalendarsDTO calendarsDto = null;

                if (thirdExportToDeviceView.ExportOnlyTicked)
                {
                    // Checked appointments only in ticked-only mode; otherwise all items are
                    // converted.
                    calendarsDto = CalendarsDTOConverter.ConvertAllChecked(appointments);
                }
                else if (thirdExportToDeviceView.ExportAllData || thirdExportToDeviceView.ExportCurrentTab)
                {
                    calendarsDto = CalendarsDTOConverter.ConvertAll(appointments);
                }
                // Should do this only when we are really going to export something
                if (calendarsDto.CalendarItems.Count > 0)
                {
                    Newtonsoft.Json.JsonSerializer serializerCalendars = new Newtonsoft.Json.JsonSerializer();
                    // Same write sequence as the other kinds: indented JSON, with the stream
                    // closed before the file is checked.
                    using (var fileStream = File.Open(calendarJson, FileMode.Create))
                    using (var streamWriter = new StreamWriter(fileStream))
                    using (JsonWriter writer = new JsonTextWriter(streamWriter))
                    {
                        writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                        serializerCalendars.Serialize(writer, calendarsDto);
                    }

                    FileInfo calendarJsonFileInfo = new FileInfo(calendarJson);
                    if (calendarJsonFileInfo.Exists)
                    {
                        // Sent to exportFolder/calendar.json on the device; the result code only
                        // affects the debug message.
                        UInt32 resultCopyApp = CopyAppFile(calendarJsonFileInfo.FullName, exportFolder + "/" + calendarJsonFileInfo.Name, connectedDeviceId, AppId);

                        if (resultCopyApp == 0)
                        {
                            Debug.WriteLine("Success - export file calendar.json");
                        }
                        else
                        {
                            Debug.WriteLine("Error - file");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports contacts to contacts.json under a Contacts subfolder, then copies the file to
        /// the device exactly as the other kinds do.
        /// </summary>
        public void ExportContacts(DirectoryInfo exportDirectoryInfo,
            string exportFolder, string connectedDeviceId)
        {
            IContactsListViewModel contactsListViewModel
                = ServiceLocator.Current.GetInstance<IContactsListViewModel>();

            IRegionsService regionsService
                = ServiceLocator.Current.GetInstance<IRegionsService>();

            IThirdExportToDeviceView thirdExportToDeviceView
                = ServiceLocator.Current.GetInstance<IThirdExportToDeviceView>();

            var exportToServerService = ServiceLocator.Current.GetInstance<IExportToServerService>();

            string contactsExportDirectory = System.IO.Path.Combine(exportDirectoryInfo.FullName, "Contacts");
            DirectoryInfo contactsExportDirectoryInfo = Directory.CreateDirectory(contactsExportDirectory);

            if (contactsExportDirectoryInfo.Exists)
            {
                List<Contact> contacts = null;
                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    // Contacts are copied on the UI dispatcher before the converter runs on this
                    // thread.
                    contacts = contactsListViewModel.Contacts.ToList();
                }));

                string contactsJson = System.IO.Path.Combine(contactsExportDirectoryInfo.FullName, "contacts.json");

                ContactsDTO contactsDto = null;

                if (thirdExportToDeviceView.ExportOnlyTicked)
                {
                    // In ticked-only mode only checked contacts go into the DTO; the other two
                    // options take all of them.
                    contactsDto = ContactsDTOConverter.ConvertAllChecked(contacts);
                }
                else if (thirdExportToDeviceView.ExportAllData || thirdExportToDeviceView.ExportCurrentTab)
                {
                    contactsDto = ContactsDTOConverter.ConvertAll(contacts);
                }
                // Should do this only when we are really going to export something
                if (contactsDto.Contacts.Count > 0)
                {
                    Newtonsoft.Json.JsonSerializer serializerContacts = new Newtonsoft.Json.JsonSerializer();
                    // Writes the DTO as indented JSON, replacing any earlier contacts.json in the
                    // subfolder.
                    using (var fileStream = File.Open(contactsJson, FileMode.Create))
                    using (var streamWriter = new StreamWriter(fileStream))
                    using (JsonWriter writer = new JsonTextWriter(streamWriter))
                    {
                        writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                        serializerContacts.Serialize(writer, contactsDto);
                    }

                    FileInfo contactsJsonFileInfo = new FileInfo(contactsJson);
                    if (contactsJsonFileInfo.Exists)
                    {
                        // Copied to exportFolder/contacts.json; because the device path is flat,
                        // this name must differ from the other kinds' file names.
                        UInt32 resultCopyApp = CopyAppFile(contactsJsonFileInfo.FullName, exportFolder + "/" + contactsJsonFileInfo.Name, connectedDeviceId, AppId);

                        if (resultCopyApp == 0)
                        {
                            Debug.WriteLine("Success - export file contacts.json");
                        }
                        else
                        {
                            Debug.WriteLine("Error - file");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports call history to callhistory.json under a CallHistory subfolder and copies it to
        /// the device, mirroring the other Export* methods.
        /// </summary>
        public void ExportCallHistory(DirectoryInfo exportDirectoryInfo,
            string exportFolder, string connectedDeviceId)
        {
            ICallHistoryListViewModel callHistoryListViewModel
                = ServiceLocator.Current.GetInstance<ICallHistoryListViewModel>();

            IRegionsService regionsService
                = ServiceLocator.Current.GetInstance<IRegionsService>();

            IThirdExportToDeviceView thirdExportToDeviceView
                = ServiceLocator.Current.GetInstance<IThirdExportToDeviceView>();

            var exportToServerService = ServiceLocator.Current.GetInstance<IExportToServerService>();

            string callHistoryExportDirectory = System.IO.Path.Combine(exportDirectoryInfo.FullName, "CallHistory");
            DirectoryInfo callHistoryExportDirectoryInfo = Directory.CreateDirectory(callHistoryExportDirectory);

            if (callHistoryExportDirectoryInfo.Exists)
            {
                List<CallHistory> callHistory = null;
                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    // The call history collection is copied on the UI dispatcher, just like the
                    // other lists.
                    callHistory = callHistoryListViewModel.CallHistory.ToList();
                }));

                string callHistoryJson = System.IO.Path.Combine(callHistoryExportDirectoryInfo.FullName, "callhistory.json");

                CallHistoriesDTO callHistoryDto = null;

                if (thirdExportToDeviceView.ExportOnlyTicked)
                {
                    // Checked entries only in ticked-only mode; otherwise every entry is
                    // converted.
                    callHistoryDto = CallHistoriesDTOConverter.ConvertAllChecked(callHistory);
                }
                else if (thirdExportToDeviceView.ExportAllData || thirdExportToDeviceView.ExportCurrentTab)
                {
                    callHistoryDto = CallHistoriesDTOConverter.ConvertAll(callHistory);
                }
                // Should do this only when we are really going to export something
                if (callHistoryDto.CallHistory.Count > 0)
                {
                    Newtonsoft.Json.JsonSerializer serializerCallHistory = new Newtonsoft.Json.JsonSerializer();
                    // The file is closed before the FileInfo check, so the copy reads complete
                    // JSON.
                    using (var fileStream = File.Open(callHistoryJson, FileMode.Create))
                    using (var streamWriter = new StreamWriter(fileStream))
                    using (JsonWriter writer = new JsonTextWriter(streamWriter))
                    {
                        writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                        serializerCallHistory.Serialize(writer, callHistoryDto);
                    }

                    FileInfo callHistoryJsonFileInfo = new FileInfo(callHistoryJson);
                    if (callHistoryJsonFileInfo.Exists)
                    {
                        // Copied as exportFolder/callhistory.json; a non-zero result is only
                        // logged and the method returns normally.
                        UInt32 resultCopyApp = CopyAppFile(callHistoryJsonFileInfo.FullName, exportFolder + "/" + callHistoryJsonFileInfo.Name, connectedDeviceId, AppId);

                        if (resultCopyApp == 0)
                        {
                            Debug.WriteLine("Success - export file callhistory.json");
                        }
                        else
                        {
                            Debug.WriteLine("Error - file");
                        }
                    }
                }
            }
        }

        #endregion Export logic

        /// <summary>
        /// Acts on the worker from the latest StartExport call; the current kind runs to completion
        /// before the cancel takes effect.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync only sets CancellationPending; Export_DoWork stops before the next kind.
            ExportBackgroundWorker.CancelAsync();
        }

        private void FourthExportToDeviceView_OnInitialized(object sender, EventArgs e)
        {
            // Registers this control's named root element with the skin manager so the current
            // skin's resources apply to it.
            changeSkinManager.AddSkinResource(this.FourthExportToDeviceViewUserControl);
        }
    }
}
