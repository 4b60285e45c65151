/*
 * Reads the contacts database from an iOS backup and turns its rows into Contact objects with
 * their numbers, emails, home pages, addresses and profile images. It then hands them to the
 * contacts list view model and button through the UI dispatcher. RecoverFromIOSBackup does the
 * work: it finds the database files through SourceFilesName and the connection-string methods,
 * reads ABPerson rows one by one, and for each row runs per-contact queries before publishing the
 * contact. After the live rows, four recovery helpers may run against the same file, and their
 * results are put at the top of the list, with phone numbers joined in through recovered
 * connections. The retrieved and recovered counters, the shared ContactsAll list and the device
 * display mode together decide how many contacts are shown and what the scan report records.
 * FindContactByPhoneNumber and FindContactByContactRowId search ContactsAll after a run.
 */
namespace IPhoneRecovery.ContactsModule.Services
{
    using ApplicationSettings.Common;
    using ApplicationSettings.Licence;
    using Infrastructure.Database;
    using Infrastructure.ViewModels;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Logging;
    using Infrastructure.Services;
    using Microsoft.Practices.ServiceLocation;
    using Util;
    using System.Collections.Generic;
    using Infrastructure.Utils;

    using ContactsList;
    using ContactsButton;

    using System;
    using System.Data.SQLite;
    using System.Linq;
    using System.IO;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.ComponentModel;
    using System.Windows.Threading;
    using Models;
    using Infrastructure.Events;
    using Models.Contacts;
    using Models.ReportInfo;
    using Microsoft.Practices.Composite.Presentation.Commands;
    using Models.Enumerations;

    /// <summary>
    /// Business logic
    /// </summary>
    public class ContactsService : IContactsService, IRecoveryModule
    {
		public int DisplayedRecoveredMessages { get; set; }

		public int DisplayedRecoveredCallHistory { get; set; }

		public int DisplayedRetrievedMessages { get; set; }

		public int DisplayedRetrievedCallHistory { get; set; }

        /// <summary>
        /// Recovers contact-search entries from the main database file. Its RecoveredFiltered list
        /// is inserted at the top of the view model after the live contacts. Because this instance
        /// lives as long as the service and DoRecovery is skipped when runRecoveryAlgorithm is
        /// false, the list read afterwards is whatever this object holds at that point.
        /// </summary>
        readonly ContactSearchsSQLiteRecovery recoveryContactSearchHistory = new ContactSearchsSQLiteRecovery();

        /// <summary>
        /// Recovers contacts from the main database. Each item in its RecoveredFiltered is matched
        /// by Guid prefix against the recovered connections to gain phone numbers.
        /// </summary>
        readonly ContactsSQLiteRecovery recoveryContacts = new ContactsSQLiteRecovery();

        /// <summary>
        /// Supplies recovered multivalue rows. Their RecordId links them to a recovered connection,
        /// and their Value becomes a phone number labelled Phone.
        /// </summary>
        readonly ContactsABMultiValueSQLiteRecovery recoveryContactABMultiValues = new ContactsABMultiValueSQLiteRecovery();

        /// <summary>
        /// Supplies recovered connections that carry both a Guid and a RecordId. These bridge
        /// recovered contacts and recovered multivalues in the join loop of RecoverFromIOSBackup.
        /// </summary>
        readonly ContactABPersonAndMultiValueConnectionSQLiteRecovery recoveryContactABPersonAndMultiValueConnections = new ContactABPersonAndMultiValueConnectionSQLiteRecovery();

        /// <summary>
        /// The contact search database
        /// </summary>
        private const string ContactsIOS641SqliteDbName = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        /// <summary>
        /// Entry 1 of SourceFilesName. It holds the ABThumbnailImage and ABFullSizeImage tables,
        /// which are read once per contact.
        /// </summary>
        private const string ContactsImagesIOS641SqliteDbName = "cd6702cea29fe89cf280a76794405adb17f9a0ee";

        private IEventAggregator eventAggregator;

        private readonly IContactsService contactsService;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        private readonly IApplicationSettings applicationSettings;
        private readonly IRegionsService regionsService;
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;
        private ILoggerFacade logger;
        /// <summary>
        /// Holds every contact published in the last RecoverFromIOSBackup run, live and recovered
        /// alike, whatever the display mode. It is cleared at the start of each run and is what the
        /// Find methods search.
        /// </summary>
        public List<Contact> ContactsAll { get; set; }
        /// <summary>
        /// Built once in the constructor with the module title and images. The scan report entry
        /// added at the end of a run is a separate, new ReportInfo.
        /// </summary>
        private readonly ReportInfo reportInfo;

        public ContactsService(IEventAggregator eventAggregator,
            IApplicationConfigurationLoader applicationConfigurationLoader, 
			IApplicationSettings applicationSettings,
			IRegionsService regionsService,
			ILoggerFacade logger,
			IDeviceLicenseManagementService deviceLicenseManagementService)
        {
            // Stores the injected services. The configuration loader is also queried below for the
            // registry subkey that picks the image resources.
            this.eventAggregator = eventAggregator;
			this.applicationSettings = applicationSettings;
			this.regionsService = regionsService;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.deviceLicenseManagementService = deviceLicenseManagementService;
            this.logger = logger;
            
            this.ContactsAll = new List<Contact>();

			// The subkey becomes part of both resource names, so each configuration needs its own
			// pair of PNGs. For example, a subkey X gives X_CONTACTS_small.png and
			// X_CONTACTS_white_small.png.
			var strRegistrySubKey = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;

			string bigImageUriStr = "/IPhoneRecovery.ContactsModule;component/Resources/" + strRegistrySubKey + "_CONTACTS_small.png";

            // The relative pack URI resolves against the ContactsModule assembly's Resources
            // folder. The image named "big" here uses the _small file and becomes the normal
            // report image.
            BitmapImage bigImageBitmapImage = new BitmapImage(new Uri(bigImageUriStr, UriKind.Relative));

            string smallImageUriStr = "/IPhoneRecovery.ContactsModule;component/Resources/" + strRegistrySubKey + "_CONTACTS_white_small.png";

            // The white variant becomes the pressed image of the report entry.
            BitmapImage smallImageBitmapImage = new BitmapImage(new Uri(smallImageUriStr, UriKind.Relative));
            
            this.reportInfo = new ReportInfo
                                   {
                                       ModuleName = Properties.Resources.ContactsTitle,
                                       ReportInfoImage = bigImageBitmapImage,
                                       ReportInfoImagePressed = smallImageBitmapImage
                                   };
        }

        /// <summary>
        /// Connection File Full Path
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public string ConnectionFileFullPath(ref IDeviceInfo device)
        {
            // Uses entry 0 of SourceFilesName, the main contacts database. The path is built
            // whether or not the file exists, so the recovery helpers get a path even when
            // ConnectionString returns null.
            var connectionFileFullPath = Path.Combine(device.BackupLocation, SourceFilesName(ref device)[0]);

            return connectionFileFullPath;
        }

        /// <summary>
        /// ios file contact search connection string
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public string ConnectionString(ref IDeviceInfo device)
        {
            var connectionFileFullPath = ConnectionFileFullPath(ref device);

            var file = new FileInfo(connectionFileFullPath);

            // A zero-length file counts as missing, because SQLite would open it as a fresh, empty
            // database without the ABPerson table. Null tells RecoverFromIOSBackup that there is
            // nothing to read.
            if (file.Exists && file.Length > 0)
            {
                // Only the data source key is set, so every connection opened from this string
                // uses the System.Data.SQLite defaults.
                return "data source=" + connectionFileFullPath;
            }
            return null;
        }

        /// <summary>
        /// Same existence and non-empty check as ConnectionString, but for entry 1 of
        /// SourceFilesName. A null result makes RecoverFromIOSBackup skip the image queries while
        /// still reading contacts.
        /// </summary>
        public string ImagesConnectionString(ref IDeviceInfo device)
        {
            var fullPath = Path.Combine(device.BackupLocation, SourceFilesName(ref device)[1]);

            var file = new FileInfo(fullPath);

            if (file.Exists && file.Length > 0)
            {
                return "data source=" + fullPath;
            }
            return null;
        }

        /// <summary>
        /// The recover from device.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="runRecoveryAlgorithm">
        /// The run Recovery Algorithm.
        /// </param>
        public void RecoverFromDevice(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
        }

		/// <summary>
		/// Has an empty body, so checkIfDcmiAlreadyExists and the device are not used.
		/// </summary>
		public void ProcessDatabaseForDevice(ref IDeviceInfo device, ref BackgroundWorker sender, bool checkIfDcmiAlreadyExists)
		{
		}

        /// <summary>
        /// Per-run counts of live rows and recovered items that reached the view model. They are
        /// reset at the start of RecoverFromIOSBackup and incremented only inside dispatcher
        /// callbacks.
        /// </summary>
        int retrieved;
        int recovered;

        /// <summary>
        /// The recover from iOS backup.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="runRecoveryAlgorithm">
        /// The run Recovery Algorithm.
        /// </param>
        public void RecoverFromIOSBackup(ref IDeviceInfo device, ref BackgroundWorker sender, 
            bool runRecoveryAlgorithm)
        {
            // Clearing ContactsAll and resetting both counters makes each call a fresh scan. The
            // view model's Contacts list is not cleared here; ClearViewModel does that.
            this.ContactsAll.Clear();
            retrieved = 0;
            recovered = 0;

            // The view model and button are resolved from the service locator. Updates to them go
            // through regionsService.CurrentDispatcher with synchronous Invoke, so this thread
            // waits for each update before reading the next row.
            var model = ServiceLocator.Current.GetInstance<IContactsListViewModel>();
            var button = ServiceLocator.Current.GetInstance<IContactsButtonView>();
            // Captured by every dispatcher lambda below, so EnableButton is called at most once
            // per run, for the first contact that reaches the UI.
            bool buttonEnabled = false;

            // A missing or empty database ends the run right after the button is disabled. In that
            // case no recovery algorithm runs and no report entry is added.
            string strConn = ConnectionString(ref device);
            if (strConn == null)
            {
                regionsService.CurrentDispatcher.Invoke(new Action(() => button.DisableButtonNoData()), new object[] { });
                return;
            }

            using (var dbConnection = new SQLiteConnection(strConn))
            {
                dbConnection.Open();

                using (var cmd = new SQLiteCommand(dbConnection))
                {
                    // retrieve contacts
                    cmd.CommandText = "SELECT ROWID, First, Last, Middle, FirstPhonetic, MiddlePhonetic, LastPhonetic, " +
                                      "Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix, FirstSort, LastSort, " +
                                      "datetime(CreationDate + 978307200, 'unixepoch', 'localtime') AS DateTimeCreationDate, datetime(ModificationDate + 978307200, 'unixepoch', 'localtime') AS DateTimeModificationDate, " +
                                      "CompositeNameFallback, ExternalIdentifier, ExternalModificationTag, ExternalUUID, StoreID, DisplayName, " +
                                      "ExternalRepresentation, FirstSortSection, LastSortSection, FirstSortLanguageIndex, LastSortLanguageIndex, " +
                                      "PersonLink, ImageURI, IsPreferredName FROM ABPerson";

                    // Date columns come back as text. The stored seconds plus a fixed offset are
                    // passed through SQLite's unixepoch and localtime modifiers, so CreationDate
                    // and ModificationDate hold strings in the form YYYY-MM-DD HH:MM:SS in the
                    // machine's local time zone.
                    cmd.Prepare();

                    using (var reader = cmd.ExecuteReader())
                    {
                        // The outer reader stays open while the nested per-contact queries run on
                        // the same connection.
                        while (reader.Read())
                        {
                            // Cancellation leaves this loop, but the code after the using blocks
                            // still runs. The recovery loops stop at their first cancellation
                            // check, and the final dispatcher call still writes the report entry.
                            if (sender.CancellationPending)
                            {
                                break;
                            }

                            // get contact
                            var contactRowId = reader["ROWID"];

                            // contactRowId is kept as the boxed reader value so it can be passed
                            // unchanged as the @ContactRowID parameter of the per-contact queries.
                            // The cast to long requires ROWID to be an integer column.
                            Contact newContact = new Contact
                                                     {
                                                         RowId = (long)contactRowId,
                                                         JobTitle = reader.GetStringOrEmpty("JobTitle"),
                                                         FirstName = reader.GetStringOrEmpty("First"),
                                                         MiddleName = reader.GetStringOrEmpty("Middle"),
                                                         LastName = reader.GetStringOrEmpty("Last"),
                                                         ImageUri = reader.GetStringOrEmpty("ImageURI"),
                                                         CreationDate = reader.GetStringOrEmpty("DateTimeCreationDate"),
                                                         ModificationDate =
                                                             reader.GetStringOrEmpty("DateTimeModificationDate"),
                                                         FirstPhonetic = reader.GetStringOrEmpty("FirstPhonetic"),
                                                         MiddlePhonetic = reader.GetStringOrEmpty("MiddlePhonetic"),
                                                         LastPhonetic = reader.GetStringOrEmpty("LastPhonetic"),
                                                         Organization = reader.GetStringOrEmpty("Organization"),
                                                         Department = reader.GetStringOrEmpty("Department"),
                                                         Note = reader.GetStringOrEmpty("Note"),
                                                         Prefix = reader.GetStringOrEmpty("Prefix"),
                                                         Suffix = reader.GetStringOrEmpty("Suffix"),
                                                         ExternalIdentifier = reader.GetStringOrEmpty("ExternalIdentifier"),
                                                         ExternalModificationTag =
                                                             reader.GetStringOrEmpty("ExternalModificationTag"),
                                                         ExternalUUID = reader.GetStringOrEmpty("ExternalUUID")
                                                     };

                            // now get the mobile number, skype id etc
                            using (var innerCmd = new SQLiteCommand(dbConnection))
                            {
                                // The LEFT OUTER JOIN keeps values whose label has no row in
                                // ABMultiValueLabel; mvl_value is then null, so a number, email or
                                // home page can end up with a null Label. Rows with a null value
                                // are excluded by the query itself.
                                innerCmd.CommandText =
                                    "SELECT mv.UID AS UniqueID, mv.record_id, mv.property, " +
                                    "mv.identifier, mv.label, mv.value, mvl.value as mvl_value " +
                                    "FROM ABMultiValue mv LEFT OUTER JOIN ABMultiValueLabel mvl ON mv.label = mvl.rowid " +
                                    "WHERE record_id = @ContactRowID and mv.value is not null";

                                innerCmd.Prepare();
                                innerCmd.Parameters.AddWithValue("@ContactRowID", contactRowId);

                                using (var innerReader = innerCmd.ExecuteReader())
                                {
                                    while (innerReader.Read())
                                    {
                                        if (sender.CancellationPending)
                                        {
                                            break;
                                        }

                                        // property selects the target list and identifier is
                                        // copied into the new item. Rows missing either are
                                        // skipped, and property codes other than the three matched
                                        // AddressBookPropertyValue members add nothing here.
                                        long? property = innerReader.GetInt64OrNull("property");
                                        long? identifier = innerReader.GetInt64OrNull("identifier");
                                        string propertyValue = innerReader.GetStringOrNull("value");
                                        string label = innerReader.GetStringOrNull("mvl_value");

                                        if (property.HasValue && identifier.HasValue)
                                        {
                                            if (property == (long)AddressBookPropertyValue.Phones &&
                                                property.HasValue)
                                            {
                                                // Items are appended in the order the query returns
                                                // them, one per matching multivalue row.
                                                newContact.ContactNumbers.Add(
                                                    new ContactNumber
                                                        {
                                                            Number = propertyValue,
                                                            Label = label,
                                                            Identifier = identifier.Value
                                                        });
                                            }
                                            else if (property == (long)AddressBookPropertyValue.Emails &&
                                                     property.HasValue)
                                            {
                                                newContact.ContactEmailAddresses.Add(
                                                    new ContactEmailAddress
                                                        {
                                                            Email = propertyValue,
                                                            Label = label,
                                                            Identifier = identifier.Value
                                                        });
                                            }
                                            else if (property == (long)AddressBookPropertyValue.Urls &&
                                                     property.HasValue)
                                            {
                                                newContact.ContactHomePages.Add(
                                                    new ContactHomePage
                                                        {
                                                            HomePageUrl = propertyValue,
                                                            Label = label,
                                                            Identifier = identifier.Value
                                                        });
                                            }
                                        }
                                    }
                                }

                                // addresses
                                innerCmd.CommandText =
                                    "select mve.parent_id, mve.key, mve.value from ABMultiValue mv, ABMultiValueEntry mve " +
                                    "where mve.parent_id = mv.rowid and mv.record_id = @ContactRowID order by mve.parent_id, mve.key asc";

                                // Rows are sorted by parent_id and then key. This ordering is what
                                // lets the loop below treat each run of equal parent_id values as
                                // one address.
                                innerCmd.Prepare();
                                innerCmd.Parameters.AddWithValue("@ContactRowID", contactRowId);

                                using (var innerReader = innerCmd.ExecuteReader())
                                {
                                    // temp and parentId track the group being filled. Because
                                    // parentId starts as null, the first row with a non-null
                                    // parent_id opens a new address.
                                    ContactAddress temp = null;
                                    long? parentId = null;
                                    while (innerReader.Read())
                                    {
                                        if (sender.CancellationPending)
                                        {
                                            break;
                                        }

                                        long? key = innerReader.GetInt64OrNull("key");

                                        string value = innerReader.GetStringOrNull("value");

                                        // Null or empty values are skipped before the grouping
                                        // test, so a parent whose values are all empty produces no
                                        // address.
                                        if (string.IsNullOrEmpty(value))
                                        {
                                            continue;
                                        }

                                        // The rows of one parent_id (they come in a run) are the
                                        // fields of one ContactAddress.
                                        if (innerReader.GetInt64OrNull("parent_id") != parentId)
                                        {
                                            // Example: rows (parent 7, key 1, X), (7, 4, Y), (9,
                                            // 2, Z) give an address for parent 7 with Country X
                                            // and City Y, then a new address for parent 9 with
                                            // Street Z.
                                            temp = new ContactAddress();
                                            parentId = innerReader.GetInt64OrNull("parent_id");
                                        }

                                        // Keys 1 to 10 map to the fields below. Any other key
                                        // leaves success false, so its value is dropped, and a
                                        // group made only of such keys is never added.
                                        var success = false;
                                        if (key == 1)
                                        {
                                            temp.Country = value;
                                            success = true;
                                        }
                                        else if (key == 2)
                                        {
                                            temp.Street = value;
                                            success = true;
                                        }
                                        else if (key == 3)
                                        {
                                            temp.Postcode = value;
                                            success = true;
                                        }
                                        else if (key == 4)
                                        {
                                            temp.City = value;
                                            success = true;
                                        }
                                        else if (key == 5)
                                        {
                                            temp.CountryShort = value;
                                            success = true;
                                        }
                                        else if (key == 6)
                                        {
                                            temp.StateOrCounty = value;
                                            success = true;
                                        }
                                        else if (key == 7)
                                        {
                                            temp.ImUsername = value;
                                            success = true;
                                        }
                                        else if (key == 8)
                                        {
                                            temp.ImType = value;
                                            success = true;
                                        }
                                        else if (key == 9)
                                        {
                                            temp.ImFullName = value;
                                            success = true;
                                        }
                                        else if (key == 10)
                                        {
                                            temp.ImProfileUrl = value;
                                            success = true;
                                        }

                                        // temp is added when its first recognised field is set.
                                        // Later fields of the same group set properties on that
                                        // same object, and the Contains check keeps it from being
                                        // added a second time.
                                        if (success && !newContact.ContactAddresses.Contains(temp))
                                        {
                                            newContact.ContactAddresses.Add(temp);
                                        }
                                    }
                                }
                            }

                            // recover images
                            var strImagesConn = ImagesConnectionString(ref device);

                            // When the images database is missing, only the image step is skipped.
                            if (strImagesConn != null)
                            using (var dbImagesConnection = new SQLiteConnection(strImagesConn))
                            {
                                // A separate connection to the images database is opened and
                                // closed for every contact row, inside the outer reader's loop.
                                dbImagesConnection.Open();
                                using (var imgCmd = new SQLiteCommand(dbImagesConnection))
                                {
                                    // Every thumbnail row for the record is read, so one contact
                                    // can collect several ContactProfileImages.
                                    imgCmd.CommandText =
                                        "SELECT ABThumbnailImage.ROWID, ABThumbnailImage.record_id, " +
                                        "ABThumbnailImage.format, ABThumbnailImage.data " +
                                        "FROM ABThumbnailImage " +
                                        "WHERE ABThumbnailImage.record_id = @ContactRowID";
                                    imgCmd.Prepare();
                                    imgCmd.Parameters.AddWithValue("@ContactRowID", contactRowId);

                                    using (var readerImg = imgCmd.ExecuteReader())
                                    {
                                        while (readerImg.Read())
                                        {
                                            if (sender.CancellationPending)
                                            {
                                                break;
                                            }

                                            long? format = readerImg.GetInt64OrNull("format");
                                            long? recid = readerImg.GetInt64OrNull("record_id");
                                            long? rowId = readerImg.GetInt64OrNull("ROWID");
                                            byte[] data = readerImg.GetByteArrayOrNull("data");

                                            // Rows missing the format, either id, or the data are
                                            // skipped. The format value is required but does not
                                            // appear in the file name.
                                            if (format.HasValue && recid.HasValue && rowId.HasValue && data != null)
                                            {
                                                // Example: record_id 12 and ROWID 3 give
                                                // ABThumbnailImage_Format_RecID_12_RowID_3.jpg. The
                                                // .jpg extension is fixed, whatever the stored
                                                // format.
                                                var fileNameNew =
                                                    "ABThumbnailImage_Format_RecID_" + recid + "_RowID_" + rowId +
                                                    ".jpg";
                                                // Thumbnails are written next to the backup database
                                                // files. Full-size images below go to the configured
                                                // extracted backup folder instead.
                                                var result = Path.Combine(device.BackupLocation, fileNameNew);
                                                try
                                                {
                                                    // create file and assign it to contact
                                                    FileUtils.CreateFile(data, result);
                                                    // The Uri is added only after CreateFile returns, so
                                                    // a failed write leaves the contact without that
                                                    // image and the loop goes on. new Uri throws on a
                                                    // relative path, and the catch absorbs that too.
                                                    newContact.ContactProfileImages.Add(new Uri(result));
                                                }
                                                catch
                                                {
                                                    // ignored
                                                }
                                            }
                                        }
                                    }

                                    // now try the full sized profile image
                                    imgCmd.CommandText =
                                        "SELECT ROWID, record_id, crop_y, data, crop_width, crop_x " +
                                        "FROM ABFullSizeImage " +
                                        "WHERE record_id = @ContactRowID limit 1";

                                    // With limit 1 there is at most one full-size image per
                                    // contact, so ContactFullSizeProfileImage is set at most once.
                                    // The crop columns are selected but not applied.
                                    imgCmd.Prepare();

                                    imgCmd.Parameters.AddWithValue("@ContactRowID", contactRowId);

                                    using (var readerImg = imgCmd.ExecuteReader())
                                    {
                                        while (readerImg.Read())
                                        {
                                            if (sender.CancellationPending)
                                            {
                                                break;
                                            }

                                            long? recid = readerImg.GetInt64OrNull("record_id");
                                            long? rowId = readerImg.GetInt64OrNull("ROWID");
                                            byte[] data = readerImg.GetByteArrayOrNull("data");

                                            if (recid.HasValue && rowId.HasValue && data != null)
                                            {
                                                var fileNameNew =
                                                    "ABFullSizeImage_Format_RecID_" + recid + "_RowID_" + rowId + ".jpg";
                                                // The configuration is fetched for each image.
                                                // Inside this block the local name hides the
                                                // applicationSettings field.
                                                var applicationSettings = this.applicationConfigurationLoader.getApplicationConfiguration();
                                                var extractedFolder = applicationSettings.ExtractedBackupFolder;
                                                var result = Path.Combine(extractedFolder, fileNameNew);
                                                try
                                                {
                                                    FileUtils.CreateFile(data, result);
                                                    // Example: record_id 12 and ROWID 5 give
                                                    // ABFullSizeImage_Format_RecID_12_RowID_5.jpg inside
                                                    // ExtractedBackupFolder.
                                                    newContact.ContactFullSizeProfileImage = new Uri(result);
                                                }
                                                catch
                                                {
                                                    // ignored
                                                }
                                            }
                                        }
                                    }
                                }
                                // Closes the images connection before the using block disposes it.
                                dbImagesConnection.Close();
                            }

                            // Outside Full mode only live contacts arriving while retrieved is 0
                            // to 19, that is the first 20, enter model.Contacts. ContactsAll and
                            // the retrieved count still take every row.
                            regionsService.CurrentDispatcher.Invoke(new Action(() =>
                                {
                                    if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Full) || retrieved < 20)
                                    {
                                        model.Contacts.Add(newContact);
                                    }

                                    ContactsAll.Add(newContact);

                                    ++retrieved;

                                    if (!buttonEnabled)
                                    {
                                        button.EnableButton();
                                        buttonEnabled = true;
                                    }
                                }), new object[] { });

                            // Runs on the calling thread after the dispatcher call returns. The
                            // first contact read becomes the selection, and later rows leave it
                            // alone while it is set.
                            if (model.SelectedContact == null)
                            {
                                model.SelectedContact = newContact;
                            }
                            
                        }

                    }

                }

            }
            // do recovery ( int the SelectedContact follows the order: 1. contact search history, 2. contact from ContactsAddressBook DB,
            // 3. contact multivalue and // 4. contact AB connection )
            if (runRecoveryAlgorithm)
            {
                // Both recoveries read the same main database path. The search-history run must
                // finish here because its RecoveredFiltered list is enumerated right below.
                recoveryContactSearchHistory.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
                recoveryContacts.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
            }

            // insert recovered contacts in the list
            // contact search history contacts
            foreach (Contact contact in recoveryContactSearchHistory.RecoveredFiltered)
            {
                // Cancellation stops publishing further search entries, but the contact recovery
                // stage below still starts.
                if (sender.CancellationPending)
                {
                    break;
                }

                // Recovered items are inserted at index 0, so they appear above the live contacts
                // in reverse of their enumeration order. Outside Full mode only the first five
                // recovered items are shown, and this cap is shared with the contact recovery loop
                // below.
                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Full) || recovered < 5)
                    {
                        model.Contacts.Insert(0, contact);
                    }

                    this.ContactsAll.Add(contact);

                    ++recovered;

                    if (!buttonEnabled)
                    {
                        button.EnableButton();
                        buttonEnabled = true;
                    }
                }), new object[] { });
            }


            // recover contacts
            if (runRecoveryAlgorithm)
            {
                // These two runs happen after the search entries are published. Their results are
                // only needed by the join in the next loop.
                recoveryContactABMultiValues.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
                recoveryContactABPersonAndMultiValueConnections.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
            }

            foreach (Contact c in recoveryContacts.RecoveredFiltered)
            {
                if (sender.CancellationPending)
                {
                    break;
                }

                // A connection belongs to contact c when its Guid starts with c.Guid. Every
                // recovered multivalue with that connection's RecordId then becomes a number
                // labelled Phone. Example: c.Guid AB12 matches connection Guid AB12-1 with
                // RecordId 40, so every multivalue with RecordId 40 is added.
                foreach (var connection in recoveryContactABPersonAndMultiValueConnections.Recovered)
                {
                    if(c.Guid!=null && connection.Guid!=null && connection.Guid.StartsWith(c.Guid))
                    {
                        // FindAll returns an empty list when nothing matches, in which case no
                        // number is added.
                        var objectFound = recoveryContactABMultiValues.RecoveredFiltered.FindAll(value => value.RecordId == connection.RecordId);
                        if(objectFound!=null)
                        {
                            foreach(var objectFoundStr in objectFound)
                            {
                                // Numbers are appended to the recovered contact's existing list.
                                // The same value can be added more than once when several
                                // connections share a RecordId.
                                c.ContactNumbers.Add(new ContactNumber()
                                                         {
                                                             Label = "Phone",
                                                             Number = objectFoundStr.Value
                                                         });
                            }
                        }
                    }
                }

                // Same insert-at-top rule and five-item cap as the search-history loop, continuing
                // the same recovered count. For example, with 3 search entries already shown in
                // Demo mode, only 2 recovered contacts are inserted.
                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Full) || recovered < 5)
                    {
                        model.Contacts.Insert(0, c);
                    }

                    this.ContactsAll.Add(c);

                    ++recovered;

                    if (!buttonEnabled)
                    {
                        button.EnableButton();
                        buttonEnabled = true;
                    }
                }), new object[] { });
            }

            // Runs last on the UI thread. It disables the button when the list is empty, sets the
            // license text, and appends the Contacts entry to the scan report.
            regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    if (model.Contacts.Count == 0)
                    {
                        button.DisableButtonNoData();
                    }

                    var contactsListView = ServiceLocator.Current.GetInstance<IContactsListView>();

                    int showRecoveredCount=0;
                    int showRetrievedCount=0;

                    // Demo mode caps the displayed counts at 20 retrieved and 5 recovered, while
                    // the real totals are passed alongside. For example, 35 retrieved and 3
                    // recovered give show counts of 20 and 3.
                    if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Demo))
                    {
                        if (retrieved < 20)
                        {
                            showRetrievedCount = retrieved;
                            if (recovered < 5)
                            {
                                showRecoveredCount = recovered;
                            }
                            else
                            {
                                showRecoveredCount = 5;
                            }
                        }
                        else
                        {
                            showRetrievedCount = 20;
                            if (recovered < 5)
                            {
                                showRecoveredCount = recovered;
                            }
                            else
                            {
                                showRecoveredCount = 5;
                            }
                        }
                        contactsListView.SetLicenseTextVariables(showRecoveredCount,recovered,showRetrievedCount, retrieved);
                        contactsListView.SetLicenseText(false);
                        contactsListView.SetVisibilityLicenseText(true);
                    }
                    else if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Full))
                    {
                        // Full mode shows every count and hides the license text. In any other
                        // mode both show counts stay 0 and the license text is left untouched.
                        showRecoveredCount = recovered;
                        showRetrievedCount = retrieved;
                        contactsListView.SetVisibilityLicenseText(false);
                    }

                    var scanReportDialogWindowViewModel = ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();

                    // A new entry is appended on every run that reaches this point. It carries
                    // both the real totals and the capped counts worked out above.
                    scanReportDialogWindowViewModel.ReportInfos.Add(new ReportInfo()
                                                                        {
                                                                            OrderIndex = 3,
                                                                            ModuleName = "Contacts",
                                                                            RetrievedCount = retrieved,
                                                                            DisplayedRetrievedCount = showRetrievedCount,
                                                                            RecoveredCount = recovered,
                                                                            DisplayedRecoveredCount = showRecoveredCount
                                                                        });
                    
                }),new object[] { });
        }

        public string ModuleOrderIndex()
        {
            // Returned as the fixed string "100", independent of the OrderIndex 3 used in the
            // report entry.
            return "100";
        }

        public RecoveryGroup RecoveryGroup()
        {
            // Puts the module in the Backup recovery group, consistent with RecoverFromIOSBackup
            // being the recovery method here that has a body.
            return global::IPhoneRecovery.Infrastructure.Services.RecoveryGroup.Backup;
        }

        public void ClearViewModel()
        {
            // Empties only the displayed list and the selection. ContactsAll keeps its contents
            // until the next RecoverFromIOSBackup run clears it.
            IContactsListViewModel viewModel = ServiceLocator.Current.GetInstance<IContactsListViewModel>();
            viewModel.Contacts.Clear();
            viewModel.SelectedContact = null;
        }

        public string[] SourceFilesName(ref IDeviceInfo device)
        {
            // The device argument is not read, so every device gets the same two names. The main
            // database comes first and the images database second, matching the indexes 0 and 1
            // used by ConnectionFileFullPath and ImagesConnectionString.
            return new string[]{ContactsIOS641SqliteDbName, ContactsImagesIOS641SqliteDbName};
        }

        public void PopulateViewModel(LicenseMode licenseMode)
        {
        }

        /// <summary>
        /// Find contact item using phone number 
        /// </summary>
        /// <param name="phoneNumber">phone number</param>
        /// <returns>found contact item or null</returns>
        public Contact FindContactByPhoneNumber(string phoneNumber)
        {
            // Searches the ContactsAll of the IContactsService registered with the service
            // locator. Contacts are scanned in ContactsAll order, where live contacts precede
            // recovered ones, so the first matching contact wins.
            var contactsService = ServiceLocator.Current.GetInstance<IContactsService>();
            bool isContactFound = false;
            Contact contactFound = null;
            foreach (Contact contact in contactsService.ContactsAll)
            {
                foreach (ContactNumber contactNumber in contact.ContactNumbers)
                {
                    // Stored numbers that are null or empty are skipped; the comparison itself is
                    // left to the AreEqual extension.
                    if (!String.IsNullOrEmpty(contactNumber.Number))
                    {
                        var equal = phoneNumber.AreEqual(contactNumber.Number);
                        if (equal)
                        {
                            isContactFound = true;
                            contactFound = contact;
                            // This break only leaves the number loop; the isContactFound flag
                            // carries the match out of the contact loop.
                            break;
                        }
                    }
                }
                if (isContactFound) break;
            }

            return contactFound;
        }

        /// <summary>
        /// Find contact item using contact row id
        /// </summary>
        /// <param name="contactRowId">contact row id</param>
        /// <returns>found contact item or null</returns>
        public Contact FindContactByContactRowId(long contactRowId)
        {
            // A linear scan over the registered service's ContactsAll that returns the first
            // contact whose RowId equals the argument, or null. When RowIds repeat, the earlier
            // entry wins.
            var contactsService = ServiceLocator.Current.GetInstance<IContactsService>();

            foreach (Contact contact in contactsService.ContactsAll)
            {
                if (contact.RowId == contactRowId)
                    return contact;
            }

            return null;
        }
    }
}
