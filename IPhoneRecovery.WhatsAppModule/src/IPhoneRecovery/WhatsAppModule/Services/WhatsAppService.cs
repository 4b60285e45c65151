/*
 * Loads WhatsApp chat sessions and their messages from a SQLite database in a device backup folder
 * into the shared list view model, then adds the messages returned by a separate recovery pass,
 * reorders the contacts and posts counts to the scan report. RecoverFromIOSBackup drives the whole
 * run: it finds the database through SourceFilesName, ConnectionFileFullPath and ConnectionString,
 * reads each chat session, then that session's messages, and for each message at most one
 * attachment through RetrieveWhatsAppMessageAttachments. Database reads run on the calling worker
 * thread, while additions to view model collections, button changes and the report entry go
 * through the regions service dispatcher. The retrieved and recovered fields are reset at the
 * start of each run and decide which messages become visible and which counts are displayed.
 * Cancellation is checked between rows of the contact, message and recovered-message loops.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.Messages;
using IPhoneRecovery.Models.ReportInfo;
using IPhoneRecovery.Util;
using IPhoneRecovery.WhatsAppModule.WhatsAppButton;
using IPhoneRecovery.WhatsAppModule.WhatsAppList;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.WhatsAppModule.Services
{
    /// <summary>
    /// Serves as both the WhatsApp service and a recovery module; ModuleOrderIndex, RecoveryGroup,
    /// ClearViewModel, SourceFilesName and PopulateViewModel are the module members, and
    /// RecoverFromDevice is the entry point that does the work.
    /// </summary>
    public class WhatsAppService : IWhatsAppService, IRecoveryModule
    {
        /// <summary>
        /// These two backup file names are returned by SourceFilesName as index 0 and index 1, and
        /// ConnectionFileFullPath tries them in that order.
        /// </summary>
        private const string WhatsAppSqliteDbName = "1b6b187a1b60b9ae8b720c79e2c67f472bab09c0";
        private const string WhatsAppSqliteDbName2 = "7c7fba66680ef796b916b067077cc246adacf01d";

        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// One recovery instance lives as long as the service, and its RecoveredFiltered collection
        /// is enumerated on every run, whether or not DoRecovery was called in that run.
        /// </summary>
        private readonly WhatsAppMessagesSQLiteRecovery recovery = new WhatsAppMessagesSQLiteRecovery();
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IContactsService contactsService;
        private IRegionsService regionsService;
        /// <summary>
        /// Cached once at construction and used by GetZContactById; RecoverFromIOSBackup reads the
        /// configured avatar path again each time it needs it.
        /// </summary>
        private string defaultAvatarPath;
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;
        /// <summary>
        /// Count of messages taken from the recovery pass during the current run; it is compared
        /// against 5 for visibility and for the displayed count.
        /// </summary>
        private int recovered;
        /// <summary>
        /// Count of messages read directly from the database during the current run; it is compared
        /// against 20 for visibility and for the displayed count.
        /// </summary>
        private int retrieved;

        public WhatsAppService(IEventAggregator eventAggregator, IContactsService contactsService,
            IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings,
            IRegionsService regionsService, IDeviceLicenseManagementService deviceLicenseManagementService)
        {
            this.eventAggregator = eventAggregator;
            this.contactsService = contactsService;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.regionsService = regionsService;
            this.deviceLicenseManagementService = deviceLicenseManagementService;

            // The registry subkey prefix picks the resource file names, so a prefix "X" gives
            // "/IPhoneRecovery.WhatsAppModule;component/Resources/X_WHATSAPP_small.png".
            string prefix = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;

            string resourcePathSmall = "/IPhoneRecovery.WhatsAppModule;component/Resources/" +
                                       prefix + "_WHATSAPP_small.png";
            BitmapImage normalImageSmall = new BitmapImage(new Uri(resourcePathSmall, UriKind.Relative));

            string resourcePathSmallWhite = "/IPhoneRecovery.WhatsAppModule;component/Resources/" +
                                            prefix + "_WHATSAPP_white_small.png";
            BitmapImage whiteImageSmall = new BitmapImage(new Uri(resourcePathSmallWhite, UriKind.Relative));

            defaultAvatarPath = applicationConfigurationLoader.getApplicationConfiguration().DefaultAvatarPath;
        }

        /// <summary>
        /// Returns a SQLite connection string only when the resolved file exists and holds at least
        /// one byte; a missing or zero-length file gives null, which RecoverFromIOSBackup treats as
        /// having no WhatsApp data.
        /// </summary>
        public string ConnectionString(ref IDeviceInfo device)
        {
            string whatsAppContactsDatabasePath = ConnectionFileFullPath(ref device);
            var fileInfo = new FileInfo(whatsAppContactsDatabasePath);
            if (fileInfo.Exists && fileInfo.Length > 0)
            {
                return "data source=" + whatsAppContactsDatabasePath;
            }

            return null;
        }

        /// <summary>
        /// Uses the first file name when that file exists, otherwise the second. The second path is
        /// returned without checking that it exists, so callers must check it themselves, as
        /// ConnectionString does.
        /// </summary>
        public string ConnectionFileFullPath(ref IDeviceInfo device)
        {
            string whatsAppContactsDatabasePath = Path.Combine(device.BackupLocation, SourceFilesName(ref device)[0]);

            var fileInfo = new FileInfo(whatsAppContactsDatabasePath);
            if (fileInfo.Exists == false)
            {
                whatsAppContactsDatabasePath = Path.Combine(device.BackupLocation, SourceFilesName(ref device)[1]);
            }
            return whatsAppContactsDatabasePath;
        }

        /// <summary>
        /// Device recovery and backup recovery follow the same path here, so both take the
        /// runRecoveryAlgorithm flag unchanged.
        /// </summary>
        public void RecoverFromDevice(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            RecoverFromIOSBackup(ref device, ref sender, runRecoveryAlgorithm);
        }

        /// <summary>
        /// Fills the view model and button resolved from the service locator, so the results land
        /// in the shared instances. Contacts are appended rather than replaced, which means
        /// ClearViewModel must be called first to avoid duplicates from an earlier run. The
        /// preconditions are that device.BackupLocation points at the backup folder and that sender
        /// is the worker whose CancellationPending is polled.
        /// </summary>
        public void RecoverFromIOSBackup(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            retrieved = 0;
            recovered = 0;
            var model = ServiceLocator.Current.GetInstance<IWhatsAppListViewModel>();
            var button = ServiceLocator.Current.GetInstance<IWhatsAppButtonView>();
            // Makes sure EnableButton is called at most once per run, when the first contact is
            // added from either the database or the recovery pass.
            bool buttonEnabled = false;

            // The wallpaper file is optional; when it is absent, WallpaperPath keeps whatever
            // value it already had.
            var fi = new FileInfo(Path.Combine(device.BackupLocation, "a36c3f9bdbfc04d4322ad81ea527a168bb17c4b9"));
            if (fi.Exists)
            {
                model.WallpaperPath = fi.FullName;
            }

            string connectionString = ConnectionString(ref device);
            // With no usable database the button is set to the no-data state and the method
            // returns early, so the recovery pass does not run, the counters are not reported and
            // no scan report entry is added.
            if (connectionString == null)
            {
                regionsService.CurrentDispatcher.Invoke(() =>
                {
                    button.DisableButtonNoData();
                });
                return;
            }

            var fileInfo = new FileInfo(Path.Combine(device.BackupLocation, "95296aadad206669ef2c5f2a3a91dc69b799c934"));
            using (var con = new SQLiteConnection(connectionString))
            {
                con.Open();

                using (var cmdContacts = new SQLiteCommand(con))
                {
                    // Every chat session row becomes one contact. The query has no ORDER BY, so
                    // contacts arrive in whatever order SQLite returns, and the final sort
                    // reorders them.
                    cmdContacts.CommandText = "SELECT ZCONTACTJID, ZPARTNERNAME FROM ZWACHATSESSION";
                    cmdContacts.Prepare();

                    using (SQLiteDataReader rdrContacts = cmdContacts.ExecuteReader())
                    {
                        while (rdrContacts.Read())
                        {
                            // This break only ends the contact loop; execution still continues to
                            // the recovery pass and the reporting block, where cancellation is
                            // checked again.
                            if (sender.CancellationPending)
                            {
                                break;
                            }

                            WhatsAppContact contact = null;
                            // Invoke is synchronous, so contact has been assigned by the time the
                            // following lines read it, and the reader is used only while this
                            // thread waits.
                            regionsService.CurrentDispatcher.Invoke(() =>
                            {
                                contact = new WhatsAppContact
                                {
                                    Recovered = false,
                                    ZContactJID = rdrContacts.GetStringOrEmpty("ZCONTACTJID"),
                                    ZPartnerName = rdrContacts.GetStringOrEmpty("ZPARTNERNAME"),
                                    ZContactProfileBitmapImage = string.Empty
                                };
                            });

                            // The backup stores the profile thumbnail under the SHA-1 hash of its
                            // domain path; a JID without '@' is taken whole.
                            int atIndex = contact.ZContactJID.IndexOf("@", StringComparison.Ordinal);
                            string iosFileName = Path.Combine(device.BackupLocation,
                                SHA1Util.SHA1HashStringForUTF8String("AppDomain-net.whatsapp.WhatsApp-Library/Media/Profile/" +
                                    (atIndex < 0 ? contact.ZContactJID : contact.ZContactJID.Substring(0, atIndex)) + ".thumb"));
                            var fiThumb = new FileInfo(iosFileName);
                            // A contact without a thumbnail file in the backup gets the configured
                            // default avatar path instead.
                            if (fiThumb.Exists)
                            {
                                contact.ZContactProfileBitmapImage = iosFileName;
                            }
                            else
                            {
                                contact.ZContactProfileBitmapImage = applicationConfigurationLoader.getApplicationConfiguration().DefaultAvatarPath;
                            }

                            // The first contact added becomes the selected conversation when
                            // nothing is selected yet, and this is also the point where the button
                            // is enabled.
                            regionsService.CurrentDispatcher.Invoke(() =>
                            {
                                model.ConversationContacts.Add(contact);
                                if (!buttonEnabled)
                                {
                                    button.EnableButton();
                                    buttonEnabled = true;
                                }
                                if (model.SelectedConversationContact == null)
                                {
                                    model.SelectedConversationContact = contact;
                                }
                            });

                            using (var cmdMessage = new SQLiteCommand(con))
                            {
                                // The JID is bound as a parameter, and the query matches messages
                                // whose sender or recipient is this JID, in ascending Z_PK order.
                                // ZDATETIME adds 978307200 seconds to zmessagedate, reads the sum
                                // as Unix seconds and converts it to local time; a NULL
                                // zmessagedate gives a NULL ZDATETIME.
                                cmdMessage.Parameters.AddWithValue("@ContactID", contact.ZContactJID);
                                cmdMessage.CommandText =
                                    "SELECT Z_PK, ztext, DATETIME(zmessagedate + 978307200, 'unixepoch', 'localtime') AS ZDATETIME, ZISFROMME, zfromjid, ztojid, zstanzaid FROM ZWAMESSAGE where ZFROMJID=@ContactID OR ZTOJID=@ContactID order by Z_PK asc";
                                cmdMessage.Prepare();
                                using (SQLiteDataReader rdrMessages = cmdMessage.ExecuteReader())
                                {
                                    while (rdrMessages.Read())
                                    {
                                        // This break leaves only the message loop; the contact
                                        // loop checks cancellation again at its next row.
                                        if (sender.CancellationPending)
                                        {
                                            break;
                                        }

                                        var message = new WhatsAppMessage
                                        {
                                            Recovered = false,
                                            ZText = rdrMessages.GetStringOrEmpty("ztext"),
                                            IsFromMe = rdrMessages.GetBoolean("ZISFROMME"),
                                            ZToJid = rdrMessages.GetStringOrEmpty("ztojid"),
                                            ZFromJid = rdrMessages.GetStringOrEmpty("zfromjid"),
                                            ZStandZAid = rdrMessages.GetStringOrEmpty("zstanzaid"),
                                            ZPrimaryKey =rdrMessages.GetInt64("Z_PK")
                                        };

                                        if (!string.IsNullOrEmpty(message.ZToJid) &&
                                            message.ZToJid.IndexOf("@s.whatsapp") > 0)
                                        {
                                            contact.Phone = "+" + message.ZToJid.Substring(0,
                                                message.ZToJid.IndexOf("@s.whatsapp"));
                                        }
                                        else if (!string.IsNullOrEmpty(message.ZFromJid) &&
                                                 message.ZFromJid.IndexOf("@s.whatsapp") > 0)
                                        {
                                            contact.Phone = "+" + message.ZFromJid.Substring(0,
                                                message.ZFromJid.IndexOf("@s.whatsapp"));
                                        }

                                        // Direction is decided only by whether the sender JID is
                                        // empty: null or empty means the message was sent by the
                                        // owner. This overwrites the ZISFROMME value read above.
                                        if (string.IsNullOrEmpty(message.ZFromJid))
                                        {
                                            message.IsFromMe = true;
                                        }
                                        else
                                        {
                                            message.IsFromMe = false;
                                        }

                                        // With a NULL date, Date stays unset. A date equal to
                                        // DateUtils.IOSDateTimeOffset is shown as the hyphen
                                        // placeholder instead of a formatted time.
                                        DateTime? dt = rdrMessages.GetDateTimeOrNull("ZDATETIME");
                                        if (dt != null)
                                        {
                                            if (!((DateTime) dt).Equals(DateUtils.IOSDateTimeOffset))
                                            {
                                                message.Date = DateUtils.DateTimeToString((DateTime) dt);
                                            }
                                            else
                                            {
                                                message.Date = StringUtils.EmptyStringHyphen;
                                            }
                                        }

                                        // Runs another query on the same open connection while the
                                        // message reader is still open. The result is null when
                                        // the message has no media row.
                                        WhatsAppMessageAttachment wba =
                                            RetrieveWhatsAppMessageAttachments(con, ref device, message.ZPrimaryKey);
                                        message.WhatsAppMessageAttachment = wba;
                                        message.WhatsAppContact = contact;

                                        regionsService.CurrentDispatcher.Invoke(() =>
                                        {
                                            // In IPhoneEmu mode every message is visible.
                                            // Otherwise only messages added while retrieved is
                                            // below 20 are visible, which is the first 20 across
                                            // all contacts in this run. For example, the 21st
                                            // message sees retrieved at 20 and stays hidden, with
                                            // IsActivated left unset. The counter is incremented
                                            // on the dispatcher right after each add, so it
                                            // follows the add order.
                                            if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(
                                                DeviceDisplayMode.IPhoneEmu) || retrieved < 20)
                                            {
                                                message.IsVisible = true;
                                                message.IsActivated = this.ResolveIfActivated();
                                            }

                                            contact.WhatsAppMessages.Add(message);
                                            retrieved++;
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The recovery algorithm is given the same file path that the connection string was
            // built from.
            if (runRecoveryAlgorithm)
            {
                recovery.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
            }
            // Each recovered message is routed by which JID is empty: an empty sender JID attaches
            // it to the contact whose JID equals ZToJid, and an empty recipient JID attaches it to
            // the contact whose JID equals ZFromJid. Messages with both JIDs set are not added.
            foreach (var whatsAppMessage in recovery.RecoveredFiltered)
            {
                if (sender.CancellationPending)
                {
                    break;
                }

                if (string.IsNullOrEmpty(whatsAppMessage.ZFromJid))
                {
                    ObservableCollection<WhatsAppContact> ownerContacts = model.ConversationContacts;
                    // The match is ordinal and exact, so JIDs differing only in letter case count
                    // as different contacts.
                    WhatsAppContact recepient = ownerContacts.FirstOrDefault(contact => String.CompareOrdinal(contact.ZContactJID, whatsAppMessage.ZToJid) == 0);

                    // With no existing conversation, a new contact is made from the JID alone: no
                    // partner name, the phone taken from the JID when it holds "@s.whatsapp", and
                    // the default avatar.
                    if (recepient == null)
                    {
                        regionsService.CurrentDispatcher.Invoke(() =>
                        {
                            recepient = new WhatsAppContact();
                            recepient.ZContactJID = whatsAppMessage.ZToJid;
                        });

                        if (!string.IsNullOrEmpty(whatsAppMessage.ZToJid) &&
                            whatsAppMessage.ZToJid.IndexOf("@s.whatsapp") > 0)
                        {
                            recepient.Phone = "+" + whatsAppMessage.ZToJid.Substring(0,
                                whatsAppMessage.ZToJid.IndexOf("@s.whatsapp"));
                        }
                        recepient.ZContactProfileBitmapImage = applicationConfigurationLoader.getApplicationConfiguration().DefaultAvatarPath;

                        regionsService.CurrentDispatcher.Invoke(() =>
                                                                    {
                                                                        // A new contact goes to index 0 when nothing has
                                                                        // been recovered yet or the list is empty, otherwise
                                                                        // to index 1. The Count check makes sure Insert(1)
                                                                        // always has an item ahead of it. For example, with
                                                                        // [A,B] and recovered 0 the list becomes [N,A,B],
                                                                        // and a later one at recovered 3 gives [N,M,A,B].
                                                                        // The sort after the loop reorders everything
                                                                        // anyway.
                                                                        if(recovered == 0 || model.ConversationContacts.Count == 0)
                                                                        {
                                        model.ConversationContacts.Insert(0, recepient);
                                                                        }else
                                                                        {
                                                                            model.ConversationContacts.Insert(1, recepient);
                                                                        }
                                        if (!buttonEnabled)
                                        {
                                            button.EnableButton();
                                            buttonEnabled = true;
                                        }
                                    });
                    }

                    whatsAppMessage.WhatsAppContact = recepient;

                    regionsService.CurrentDispatcher.Invoke(() =>
                    {
                        // Outside IPhoneEmu mode only the first 5 recovered messages of the run
                        // become visible, because recovered is checked before it is incremented.
                        if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.IPhoneEmu) || recovered < 5)
                        {
                            whatsAppMessage.IsVisible = true;
                            whatsAppMessage.IsActivated = this.ResolveIfActivated();
                        }

                        recovered++;
                        recepient.WhatsAppMessages.Add(whatsAppMessage);
                        // The contact is flagged as holding a deleted message whether or not that
                        // message was made visible.
                        recepient.ContainsDeletedMessage = true;
                    });
                }
                else if (string.IsNullOrEmpty(whatsAppMessage.ZToJid))
                {
                    ObservableCollection<WhatsAppContact> ownerContacts = model.ConversationContacts;
                    WhatsAppContact senderContact =
                        ownerContacts.FirstOrDefault(
                            contact => String.CompareOrdinal(contact.ZContactJID, whatsAppMessage.ZFromJid) == 0);

                    if (senderContact == null)
                    {
                        regionsService.CurrentDispatcher.Invoke(() =>
                        {
                            senderContact = new WhatsAppContact();
                            senderContact.ZContactJID = whatsAppMessage.ZFromJid;
                        });

                        if (!string.IsNullOrEmpty(whatsAppMessage.ZFromJid) &&
                            whatsAppMessage.ZFromJid.IndexOf("@s.whatsapp") > 0)
                        {
                            senderContact.Phone = "+" + whatsAppMessage.ZFromJid.Substring(0,
                                whatsAppMessage.ZFromJid.IndexOf("@s.whatsapp"));
                        }
                        senderContact.ZContactProfileBitmapImage = applicationConfigurationLoader.getApplicationConfiguration().DefaultAvatarPath;

                        regionsService.CurrentDispatcher.Invoke(() =>
                                                                    {
                        if (recovered == 0 || model.ConversationContacts.Count == 0)
                        {
                            model.ConversationContacts.Insert(0, senderContact);
                        }else
                        {
                            model.ConversationContacts.Insert(1, senderContact);
                        }
                        if (!buttonEnabled)
                        {
                            button.EnableButton();
                            buttonEnabled = true;
                        }
                    });
                    }

                    whatsAppMessage.WhatsAppContact = senderContact;

                    regionsService.CurrentDispatcher.Invoke(() =>
                    {
                        if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.IPhoneEmu) || recovered < 5)
                        {
                            whatsAppMessage.IsVisible = true;
                            whatsAppMessage.IsActivated = this.ResolveIfActivated();
                        }

                        recovered++;
                        senderContact.WhatsAppMessages.Add(whatsAppMessage);
                        senderContact.ContainsDeletedMessage = true;
                    });
                }
            }


            regionsService.CurrentDispatcher.Invoke(() =>
            {
                // Sorts contacts by the number of messages that have both Recovered and IsVisible
                // set, highest first, then by partner name, then by phone. Moving each sorted item
                // to index i in turn leaves positions 0 to i-1 already correct, so the collection
                // ends up in exactly the sorted order and raises move notifications instead of
                // being rebuilt.
                var sortedContacts = model.ConversationContacts.OrderByDescending(x => x.WhatsAppMessages.Count(m => m.Recovered && m.IsVisible)).ThenBy(x => x.ZPartnerName).ThenBy(x => x.Phone).ToList();
                for (int i = 0; i < sortedContacts.Count; i++)
                    model.ConversationContacts.Move(model.ConversationContacts.IndexOf(sortedContacts[i]), i);

            });

            regionsService.CurrentDispatcher.Invoke(() =>
            {
                // The no-data state can still be set here when the database opened but held no
                // sessions and the recovery pass added no contacts.
                if (model.ConversationContacts.Count == 0)
                {
                    button.DisableButtonNoData();
                }

                var model1 = ServiceLocator.Current.GetInstance<IWhatsAppListView>();
                int displayedRecoveredCount = 0;
                int displayedRetrievedCount = 0;
                // In Trailer mode the displayed counts are capped to match the visibility limits:
                // at most 20 retrieved and 5 recovered. For example, retrieved 37 and recovered 3
                // display as 20 and 3. IPhoneEmu shows the full counts and hides the license text.
                // Any other mode leaves both displayed counts at 0 and does not touch the license
                // text.
                if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Trailer))
                {
                    if (retrieved < 20)
                    {
                        displayedRetrievedCount = retrieved;
                        if (recovered >= 5)
                        {
                            displayedRecoveredCount = 5;
                        }
                        else
                        {
                            displayedRecoveredCount = recovered;
                        }
                    }
                    else
                    {
                        displayedRetrievedCount = 20;
                        if (recovered >= 5)
                        {
                            displayedRecoveredCount = 5;
                        }
                        else
                        {
                            displayedRecoveredCount = recovered;
                        }
                    }
                    model1.SetLicenseTextVariables(displayedRecoveredCount, recovered, displayedRetrievedCount,
                                                    retrieved);
                    model1.SetLicenseText(false);
                    model1.SetVisibilityLicenseText(true);
                }
                else if(deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.IPhoneEmu))
                {
                    displayedRecoveredCount = recovered;
                    displayedRetrievedCount = retrieved;
                    model1.SetVisibilityLicenseText(false);
                }

                var scanReportViewModel = ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();
                // One report entry is added each time a run gets this far; a second run adds
                // another entry and does not replace the first.
                scanReportViewModel.ReportInfos.Add(new ReportInfo()
                {
                    OrderIndex = 2,
                    ModuleName = "WhatsApp",
                    RetrievedCount = retrieved,
                    DisplayedRetrievedCount = displayedRetrievedCount,
                    RecoveredCount = recovered,
                    DisplayedRecoveredCount = displayedRecoveredCount
                });


            });
        }
        private void MergeWhatsAppContactsProfileImagesWithStandardContacts()
        {
            return;
        }

        public string ModuleOrderIndex()
        {
            return "925";
        }

        public RecoveryGroup RecoveryGroup()
        {
            return IPhoneRecovery.Infrastructure.Services.RecoveryGroup.Both;
        }

        /// <summary>
        /// Empties the shared contact list and clears the selection. It does not touch
        /// WallpaperPath, and the counters are reset by the next recovery run.
        /// </summary>
        public void ClearViewModel()
        {
            var model = ServiceLocator.Current.GetInstance<IWhatsAppListViewModel>();
            model.ConversationContacts.Clear();
            model.SelectedConversationContact = null;
        }

        /// <summary>
        /// Returns the same two names for every device; ConnectionFileFullPath depends on their
        /// order.
        /// </summary>
        public string[] SourceFilesName(ref IDeviceInfo device)
        {
            return new[] { WhatsAppSqliteDbName, WhatsAppSqliteDbName2 };
        }

        public void PopulateViewModel(LicenseMode licenseMode)
        {
        }

        /// <summary>
        /// Builds an attachment from the first media row for the message and returns right away, so
        /// any further rows are ignored, and null is returned when there is none. Each stored path
        /// is given a leading "/", prefixed with the app domain, hashed and joined to the backup
        /// folder. For example, "Media/a.jpg" becomes "/Media/a.jpg", and the hash of
        /// "AppDomain-net.whatsapp.WhatsApp-Library/Media/a.jpg" is the file name. An empty path
        /// becomes "/" and is still hashed. Whether the file exists is not checked.
        /// </summary>
        private WhatsAppMessageAttachment RetrieveWhatsAppMessageAttachments(SQLiteConnection con,
            ref IDeviceInfo device, long zPrimaryKey)
        {
            using (var cmdContacts = new SQLiteCommand(con))
            {
                cmdContacts.Parameters.AddWithValue("@ZMessageID", zPrimaryKey);
                cmdContacts.CommandText =
                    "SELECT Z_PK, ZFILESIZE, ZMOVIEDURATION, ZMEDIALOCALPATH, ZTHUMBNAILLOCALPATH, ZXMPPTHUMBPATH FROM ZWAMEDIAITEM WHERE ZMESSAGE = @ZMessageID";
                cmdContacts.Prepare();
                using (SQLiteDataReader rdrContacts = cmdContacts.ExecuteReader())
                {
                    while (rdrContacts.Read())
                    {
                        string databasePath = rdrContacts.GetStringOrEmpty("ZMEDIALOCALPATH");
                        if (!databasePath.StartsWith("/"))
                        {
                            databasePath = "/" + databasePath;
                        }
                        string iosFileName =
                            SHA1Util.SHA1HashStringForUTF8String("AppDomain-net.whatsapp.WhatsApp-Library" + databasePath);

                        var whatsAppContactAttachment = new WhatsAppMessageAttachment
                        {
                            Recovered = false,
                            ZFileSize = rdrContacts.GetInt64OrNull("ZFILESIZE"),
                            ZMediaLocalPath = Path.Combine(device.BackupLocation, iosFileName),
                            ZMovieDuration = rdrContacts.GetInt64OrNull("ZMOVIEDURATION") ?? 0,
                            OriginalZMediaLocalPath = databasePath
                        };

                        // The thumbnail path comes from ZXMPPTHUMBPATH and goes through the same
                        // normalising and hashing as the media path.
                        databasePath = rdrContacts.GetStringOrEmpty("ZXMPPTHUMBPATH");
                        if (!databasePath.StartsWith("/"))
                        {
                            databasePath = "/" + databasePath;
                        }
                        whatsAppContactAttachment.OriginalZThumbnailLocalPath = databasePath;

                        iosFileName =
                            SHA1Util.SHA1HashStringForUTF8String("AppDomain-net.whatsapp.WhatsApp-Library" +
                                                                  databasePath);
                        whatsAppContactAttachment.ZThumbnailLocalPath = Path.Combine(device.BackupLocation, iosFileName);
                        return whatsAppContactAttachment;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first session whose JID matches exactly, or null. Unlike
        /// RecoverFromIOSBackup, the thumbnail path here is a plain relative path under the backup
        /// folder rather than a hashed name. The JID must contain '@', because IndexOf returns -1
        /// otherwise and Substring then throws ArgumentOutOfRangeException.
        /// </summary>
        public WhatsAppContact GetZContactById(SQLiteConnection con, ref IDeviceInfo device, string zcontactjid)
        {
            using (var cmdContacts = new SQLiteCommand(con))
            {
                cmdContacts.Parameters.AddWithValue("@ContactID", zcontactjid);
                cmdContacts.CommandText =
                    "SELECT ZCONTACTJID, ZPARTNERNAME FROM ZWACHATSESSION WHERE ZCONTACTJID = @ContactID LIMIT 1";
                cmdContacts.Prepare();
                using (SQLiteDataReader rdrContacts = cmdContacts.ExecuteReader())
                {
                    while (rdrContacts.Read())
                    {
                        var contact = new WhatsAppContact
                        {
                            Recovered = false,
                            ZContactJID = rdrContacts.GetStringOrEmpty("ZCONTACTJID"),
                            ZPartnerName = rdrContacts.GetStringOrEmpty("ZPARTNERNAME"),
                            ZContactProfileBitmapImage = String.Empty
                        };

                        string iosFileName = Path.Combine(device.BackupLocation,
                            Path.Combine("AppDomain-net.whatsapp.WhatsApp/Library/Media/Profile",
                                contact.ZContactJID.Substring(0, contact.ZContactJID.IndexOf("@", StringComparison.Ordinal)) +
                                ".thumb"));
                        var fiThumb = new FileInfo(iosFileName);
                        if (fiThumb.Exists)
                        {
                            contact.ZContactProfileBitmapImage = iosFileName;
                        }
                        else
                        {
                            contact.ZContactProfileBitmapImage = defaultAvatarPath;
                        }

                        return contact;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the settings from the service locator on every call, not from the injected
        /// field. It returns true only for RegisteredOnIPhone and is called once for each message
        /// made visible.
        /// </summary>
        protected bool ResolveIfActivated()
        {
            var applicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();
            if (applicationSettings.LicenseMode.Equals(LicenseMode.RegisteredOnIPhone))
            {
                return true;
            }
            return false;
        }   
    }
}
