/*
 * Reads a messages SQLite database (group_member and message tables) from a device backup and
 * fills the messages list view model with one ConversationContact per message group, matched to
 * address-book contacts where possible. Process collects group ids, builds each conversation and
 * loads its messages through LoadConversationMessages on that group's open connection. It then
 * calls RecoverDeletedMessages, sets license text and adds a scan report entry. The retrieved and
 * recovered counters, reset per run, are shared by these methods and set the caps of 20 existing
 * and 5 deleted visible messages. View model, button and view changes go through
 * regionsService.CurrentDispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.ContactsModule.ContactsList;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Utils;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.MessagesModule.MessagesButton;
using IPhoneRecovery.MessagesModule.MessagesList;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Models.Messages;
using IPhoneRecovery.Models.ReportInfo;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.ServiceLocation;
using System.Data.SQLite;

namespace IPhoneRecovery.MessagesModule.Services
{
    /// <summary>
    /// Contact lookups (the FindContactFrom… methods) and ResolveIfActivated are not declared here
    /// and come from the AbstractIOSDBProcessor base; the interface is satisfied by Process.
    /// </summary>
    public class MessagesIOS56DBProcessor : AbstractIOSDBProcessor, IMessagesIOS56Processor
    {
        //#iOS 5 and iOS6 database file
        private const string MessagesSqliteDbName = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";

        /// <summary>
        /// Set only when recovery runs; if Process is called with runRecoveryAlgorithm false before
        /// any earlier run, this is still null and RecoverDeletedMessages treats it as empty.
        /// </summary>
        private List<IPhoneRecovery.Models.Messages.Message> recoveredFiltered;
        /// <summary>
        /// Deleted messages attached during the run. Reset by Process, incremented only inside
        /// dispatcher calls and read before each increment, so the ScanPart check recovered &lt; 5
        /// admits the first five of the run; reported as the total deleted count.
        /// </summary>
        private int recovered = 0;
        /// <summary>
        /// Existing messages loaded across all groups of the run. Reset by Process and incremented
        /// inside the dispatcher after each message is added; outside ScanAll, messages stop
        /// becoming visible once it reaches 20.
        /// </summary>
        private int retrieved = 0;

        private readonly IEventAggregator eventAggregator;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        private readonly IApplicationSettings applicationSettings;
        private readonly IRegionsService regionsService;
        private readonly IMessagesButtonView messagesButtonView;
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;
        /// <summary>
        /// Keeps EnableButton to one call per run; Process resets it, and both the group loop and
        /// the unmatched-recovery path set it after enabling.
        /// </summary>
        private bool buttonEnabled = false;

        public MessagesIOS56DBProcessor(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader, 
            IApplicationSettings applicationSettings, IRegionsService regionsService, IMessagesButtonView messagesButtonView,
            IDeviceLicenseManagementService deviceLicenseManagementService)
        {
            this.eventAggregator = eventAggregator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.regionsService = regionsService;
            this.messagesButtonView = messagesButtonView;
            this.deviceLicenseManagementService = deviceLicenseManagementService;
        }

        /// <summary>
        /// Joins the backup folder with the fixed database file name; RecoverDeletedMessages hands
        /// this path, not the connection string, to the recovery routine.
        /// </summary>
        public string ConnectionFileFullPath(ref IDeviceInfo device)
        {
            return Path.Combine(device.BackupLocation, MessagesSqliteDbName);
        }

        /// <summary>
        /// Runs a whole scan for one device. A null connection string only disables the button;
        /// otherwise every group becomes a ConversationContact with its messages, deleted messages
        /// are recovered or reused according to runRecoveryAlgorithm, and the license text and scan
        /// report are updated from the counters. sender supplies CancellationPending; device
        /// supplies the backup location for recovery.
        /// </summary>
        public void Process(ref IDeviceInfo device, ref BackgroundWorker sender, string connectionString, bool runRecoveryAlgorithm)
        {
            #region "Do what we can if no database (eg iPod has neither SMS nor MmsSMS database)"

            // Leaving here skips the counter reset, recovery, the license text and the scan report
            // entry, so earlier counts and list contents stay as they were.
            if (connectionString == null)
            {
                regionsService.CurrentDispatcher.Invoke(() =>
                {
                    messagesButtonView.DisableButtonNoData();
                });
                return;
            }

            #endregion

            // Reset before any group is read so the first member seen in this run enables the
            // button again.
            buttonEnabled = false;

            #region "Setup"

            // Counters restart so the visibility caps and the report describe this run only.
            retrieved = 0;
            recovered = 0;
            IMessagesListViewModel model = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();
            ServiceLocator.Current.GetInstance<IContactsListViewModel>(); //initialize IContactsListViewModel

            #endregion

            #region "Query Database for Conversations in a List"

            // Group ids are read in full on their own connection, which is closed before each
            // group is handled on a fresh one; the distinct ids come back ascending, which is the
            // order conversations are added.
            List<long> conversations = new List<long>();

            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                connection.Open();

                string query = "SELECT distinct(group_id) from group_member order by group_id";

                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = query;
                    command.Prepare();

                    using (SQLiteDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Cancellation ends only this read; ids gathered so far still go
                            // through the group loop below, which does not check
                            // CancellationPending itself.
                            if (sender.CancellationPending)
                            {
                                break;
                            }

                            long groupId = dataReader.GetInt64("group_id");
                            conversations.Add(groupId);
                        }
                    }
                }
            }

            #endregion

            #region "Iterate through list of Conversations and locate conversation parties (member contacts)"

            foreach (long c in conversations)
            {
                #region "1. Locate member contacts for this group"

                //member contacts (MC) for current gc
                List<GroupMember> mcList = new List<GroupMember>();

                // Each group opens its own connection and keeps it open until its messages are
                // loaded, since LoadConversationMessages reads through it.
                using (SQLiteConnection con = new SQLiteConnection(connectionString))
                {
                    con.Open();

                    string query = "SELECT address, country from group_member where group_id=@GroupId";
                    using (SQLiteCommand cmd = new SQLiteCommand(con))
                    {
                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@GroupId", c);
                        cmd.Prepare();
                        using (SQLiteDataReader dataR = cmd.ExecuteReader())
                        {
                            while (dataR.Read())
                            {
                                // A cancelled read still builds and adds the conversation from the
                                // members read so far.
                                if (sender.CancellationPending)
                                {
                                    break;
                                }

                                string address = dataR.GetStringOrEmpty("address");
                                string country = dataR.GetStringOrEmpty("country");

                                mcList.Add(new GroupMember
                                {
                                    Country = country,
                                    Address = address
                                });
                            }
                        }
                    }

                    // The conversation is created inside the dispatcher call and used on this
                    // thread right after, so this code relies on Invoke running the delegate
                    // before returning; otherwise GroupId would be set on null.
                    ConversationContact conversationContact = null;
                    regionsService.CurrentDispatcher.Invoke(() =>
                    {
                        //Create a new ConversationContact (similar to group_member)
                        conversationContact = new ConversationContact();
                    });
                    conversationContact.GroupId = c;

                    #endregion

                    //For each contact in this group
                    foreach (var member in mcList)
                    {
                        // Tracks whether the address-book lookup succeeded; an unmatched member,
                        // including a phone or email that fails lookup, falls through to
                        // classification in 2c.
                        bool contactFound = false;

                        //2a. For phone number, attempt to link to contact in Contacts
                        if (PhoneNumberUtils.IsPhoneNumber(member.Address))
                        {
                            // A matched contact adds the member's number, its email and name.
                            Contact contact = FindContactFromContactsListByPhoneNumber(member.Address, ref sender);
                            if (contact != null)
                            {
                                contactFound = true;
                                regionsService.CurrentDispatcher.Invoke(() =>
                                {
                                    conversationContact.PhoneNumbers.Add(new ContactPhoneNumber { PhoneNumber = member.Address });
                                    // ContactEmailAddressesText and FullName are taken as whole
                                    // strings, each a single entry; empty ones are skipped.
                                    if (!String.IsNullOrEmpty(contact.ContactEmailAddressesText))
                                    {
                                        conversationContact.Emails.Add(contact.ContactEmailAddressesText);
                                    }

                                    if (!String.IsNullOrEmpty(contact.FullName))
                                    {
                                        conversationContact.Names.Add(contact.FullName);
                                    }

                                    if (!buttonEnabled)
                                    {
                                        messagesButtonView.EnableButton();
                                        buttonEnabled = true;
                                    }

                                    // The first matched conversation becomes the selection even
                                    // though it joins ConversationContacts only after its messages
                                    // load; later matches leave the selection alone.
                                    if (model.SelectedConversationContact == null)
                                    {
                                        model.SelectedConversationContact = conversationContact;
                                    }
                                });
                            }
                        }
                        //2b. For email address, attempt to link to email address in Contacts
                        else if (EmailUtils.IsEmailAddress(member.Address))
                        {
                            Contact contact = FindContactFromContactsListByEmailAddress(member.Address, ref sender);
                            if (contact != null)
                            {
                                contactFound = true;
                                regionsService.CurrentDispatcher.Invoke(() =>
                                {
                                    // On an email match, the contact's ContactNumbersText goes in
                                    // as one phone number entry, skipped when empty.
                                    if (!String.IsNullOrEmpty(contact.ContactNumbersText))
                                    {
                                        conversationContact.PhoneNumbers.Add(new ContactPhoneNumber { PhoneNumber = contact.ContactNumbersText });
                                    }

                                    if (!String.IsNullOrEmpty(contact.FullName))
                                    {
                                        conversationContact.Names.Add(contact.FullName);
                                    }

                                    if (!buttonEnabled)
                                    {
                                        messagesButtonView.EnableButton();
                                        buttonEnabled = true;
                                    }

                                    if (model.SelectedConversationContact == null)
                                    {
                                        model.SelectedConversationContact = conversationContact;
                                    }
                                });
                            }
                        }

                        //2c. If no contact was matched, attempt to classify address as phone, email or other
                        if (!contactFound)
                        {
                            // The same phone-then-email checks place the raw address; anything
                            // passing neither is kept as a name, so every unmatched member leaves
                            // some entry on the conversation.
                            regionsService.CurrentDispatcher.Invoke(() =>
                                {
                                    if (PhoneNumberUtils.IsPhoneNumber(member.Address))
                                    {
                                        conversationContact.PhoneNumbers.Add(new ContactPhoneNumber
                                        {
                                            PhoneNumber = member.Address
                                        });
                                    }
                                    else if (EmailUtils.IsEmailAddress(member.Address))
                                    {
                                        conversationContact.Emails.Add(member.Address);
                                    }
                                    else
                                    {
                                        conversationContact.Names.Add(member.Address);
                                    }

                                    // Unmatched members enable the button too, so any group with
                                    // at least one member enables it.
                                    if (!buttonEnabled)
                                    {
                                        messagesButtonView.EnableButton();
                                        buttonEnabled = true;
                                    }
                                });
                        }
                    }

                    #region "3. For each member contact, load messages"

                    // Must run inside this using block: it reuses con, which is disposed when the
                    // block ends.
                    LoadConversationMessages(conversationContact, con, ref sender, ref device);

                    // Adding after loading means the conversation appears in the list already
                    // filled; conversations keep the ascending group id order.
                    regionsService.CurrentDispatcher.Invoke(() =>
                    {
                        //Add the conversation to the messages list
                        model.ConversationContacts.Add(conversationContact);
                    });

                    #endregion
                }
            }

            #endregion

            #region "Recover Deleted Messages"

            // Runs after every group is loaded and before results are shown, so the final counts
            // include recovered messages.
            RecoverDeletedMessages(ref device, ref sender, runRecoveryAlgorithm);

            #endregion

            #region "Show results"

            regionsService.CurrentDispatcher.Invoke(() =>
            {
                //no SMS or Conversation found
                if (model.ConversationContacts.Count == 0)
                {
                    // Checked after recovery, so a database with no groups but with recovered
                    // messages keeps the button enabled.
                    messagesButtonView.DisableButtonNoData();
                }

                IMessagesListView messagesListView = ServiceLocator.Current.GetInstance<IMessagesListView>();

                int currentDeletedCount = 0;
                int currentExistingCount = 0;

                // ScanPart shows at most 20 existing and 5 deleted messages: retrieved 37 with
                // recovered 3 gives 20 and 3, retrieved 12 with recovered 8 gives 12 and 5. The
                // totals go to the license text beside these displayed counts.
                if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.ScanPart))
                {
                    if (retrieved < 20)
                    {
                        currentExistingCount = retrieved;
                        if (recovered >= 5)
                        {
                            currentDeletedCount = 5;
                        }
                        else
                        {
                            currentDeletedCount = recovered;
                        }
                    }
                    else
                    {
                        currentExistingCount = 20;
                        if (recovered >= 5)
                        {
                            currentDeletedCount = 5;
                        }
                        else
                        {
                            currentDeletedCount = recovered;
                        }
                    }

                    messagesListView.SetLicenseTextVariables(currentDeletedCount, recovered, currentExistingCount, retrieved);
                    messagesListView.SetLicenseText(false);
                    messagesListView.SetVisibilityLicenseText(true);
                }
                else if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.ScanAll))
                {
                    // ScanAll displays everything and hides the license text; in any other mode
                    // both displayed counts stay 0 and the text's visibility is left unchanged.
                    currentDeletedCount = recovered;
                    currentExistingCount = retrieved;
                    messagesListView.SetVisibilityLicenseText(false);
                }

                // Each run that reaches this point adds one Messages entry holding both the raw
                // and displayed counts.
                IScanReportDialogWindowViewModel scanReportDialogWindowViewModel =
                    ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();

                scanReportDialogWindowViewModel.ReportInfos.Add(new ReportInfo
                    {
                        OrderIndex = 1,
                        ModuleName = "Messages",
                        RetrievedCount = retrieved,
                        DisplayedRetrievedCount = currentExistingCount,
                        RecoveredCount = recovered,
                        DisplayedRecoveredCount = currentDeletedCount,
                    });
            });

            #endregion
        }

        /// <summary>
        /// Attaches deleted messages to conversations: each is matched by address type to an
        /// existing conversation or gets a new one at the top, made visible within the display-mode
        /// caps and counted in recovered. Afterwards the list is reordered in place. When
        /// runRecoveryAlgorithm is false, the messages kept from an earlier run are attached again.
        /// </summary>
        public void RecoverDeletedMessages(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            IMessagesListViewModel model = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();

            if (runRecoveryAlgorithm)
            {
                // Recovery reads the database file from the backup path, not through the
                // connection used for the groups; its filtered result replaces any earlier one.
                MessagesIOS56SQLiteRecovery recovery = new MessagesIOS56SQLiteRecovery();
                recovery.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
                recoveredFiltered = recovery.RecoveredFiltered;
            }

            int unknownConversationContactCounter = 1;
            foreach (IPhoneRecovery.Models.Messages.Message recoveredMessage in recoveredFiltered ?? new List<IPhoneRecovery.Models.Messages.Message>())
            {
                // Cancelling stops attaching further messages, but the reorder below still runs on
                // what is in the list.
                if (sender.CancellationPending)
                {
                    break;
                }

                bool contactFound = false;
                // The address decides the lookup: phone number first, then email, else a name
                // lookup with the raw address; a null result leaves contactFound false for the
                // fallback below.
                if (PhoneNumberUtils.IsPhoneNumber(recoveredMessage.Address))
                {
                    ConversationContact contact = FindContactFromConversationContactsListByPhoneNumber(recoveredMessage.Address, ref sender);

                    if (contact != null)
                    {
                        contactFound = true;
                        regionsService.CurrentDispatcher.Invoke(() =>
                        {
                            recoveredMessage.ConversationContact = contact;
                            // recovered is read before this message increments it, so in ScanPart
                            // the first five attached messages (recovered 0 to 4) become visible
                            // and the sixth, seeing 5, stays hidden; modes other than ScanPart and
                            // ScanAll leave visibility unset.
                            if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.ScanPart))
                            {
                                if (recovered < 5)
                                {
                                    recoveredMessage.IsVisible = true;
                                    recoveredMessage.IsActivated = ResolveIfActivated();
                                }
                            }
                            else if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.ScanAll))
                            {
                                recoveredMessage.IsVisible = true;
                                recoveredMessage.IsActivated = ResolveIfActivated();
                            }
                            // Inserting at 0 puts deleted messages ahead of the loaded ones, and
                            // each later one ahead of the earlier, so they appear in reverse order
                            // of recoveredFiltered.
                            contact.Messages.Insert(0, recoveredMessage);
                            recovered++;
                            contact.ContainsDeletedMessage = true;
                        });
                    }
                }
                else if (EmailUtils.IsEmailAddress(recoveredMessage.Address))
                {
                    ConversationContact contact = FindContactFromConversationContactsListByEmailAddress(recoveredMessage.Address, ref sender);

                    if (contact != null)
                    {
                        contactFound = true;
                        regionsService.CurrentDispatcher.Invoke(() =>
                        {
                            recoveredMessage.ConversationContact = contact;
                            if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.ScanPart))
                            {
                                if (recovered < 5)
                                {
                                    recoveredMessage.IsVisible = true;
                                    recoveredMessage.IsActivated = ResolveIfActivated();
                                }
                            }
                            else if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.ScanAll))
                            {
                                recoveredMessage.IsVisible = true;
                                recoveredMessage.IsActivated = ResolveIfActivated();
                            }
                            contact.Messages.Insert(0, recoveredMessage);
                            recovered++;
                            contact.ContainsDeletedMessage = true;
                        });
                    }
                }
                else
                {
                    ConversationContact contact = FindContactFromConversationContactsListByName(recoveredMessage.Address, ref sender);

                    if (contact != null)
                    {
                        contactFound = true;
                        regionsService.CurrentDispatcher.Invoke(() =>
                        {
                            recoveredMessage.ConversationContact = contact;
                            if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.ScanPart))
                            {
                                if (recovered < 5)
                                {
                                    recoveredMessage.IsVisible = true;
                                    recoveredMessage.IsActivated = ResolveIfActivated();
                                }
                            }
                            else if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.ScanAll))
                            {
                                recoveredMessage.IsVisible = true;
                                recoveredMessage.IsActivated = ResolveIfActivated();
                            }
                            contact.Messages.Insert(0, recoveredMessage);
                            recovered++;
                            contact.ContainsDeletedMessage = true;
                        });
                    }
                }

                // contactFound is set on this thread above and read here inside the dispatcher
                // call; only an unmatched message creates a conversation.
                regionsService.CurrentDispatcher.Invoke(() =>
                {
                    if (!contactFound)
                    {
                        string unknownContactName = "Unknown " + unknownConversationContactCounter++;
                        // Unlike the group loop, this conversation is created directly inside the
                        // dispatcher call and GroupId is not assigned; its single address is
                        // stored as phone, email or name by the same checks.
                        ConversationContact conversationContact = new ConversationContact();

                        if (PhoneNumberUtils.IsPhoneNumber(recoveredMessage.Address))
                        {
                            conversationContact.PhoneNumbers.Add(new ContactPhoneNumber { PhoneNumber = recoveredMessage.Address });
                        }
                        else if (EmailUtils.IsEmailAddress(recoveredMessage.Address))
                        {
                            conversationContact.Emails.Add(recoveredMessage.Address);
                        }
                        else
                        {
                            conversationContact.Names.Add(recoveredMessage.Address);
                        }

                        recoveredMessage.ConversationContact = conversationContact;
                        if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.ScanPart))
                        {
                            if (recovered < 5)
                            {
                                recoveredMessage.IsVisible = true;
                                recoveredMessage.IsActivated = ResolveIfActivated();
                            }
                        }
                        else if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.ScanAll))
                        {
                            recoveredMessage.IsVisible = true;
                            recoveredMessage.IsActivated = ResolveIfActivated();
                        }
                        conversationContact.Messages.Insert(0, recoveredMessage);

                        conversationContact.ContainsDeletedMessage = true;
                        // New conversations go to the top; the reorder below then decides their
                        // final place.
                        model.ConversationContacts.Insert(0, conversationContact);

                        // Incremented after the visibility check, as in the matched paths, so the
                        // cap of five counts unmatched and matched messages together.
                        recovered++;

                        if (!buttonEnabled)
                        {
                            messagesButtonView.EnableButton();
                            buttonEnabled = true;
                        }
                    }
                });
            }

            regionsService.CurrentDispatcher.Invoke(() =>
                {
                    // Conversations with more visible recovered messages come first, then by Name,
                    // Phone and Email ascending; hidden recovered messages and loaded messages
                    // (Recovered false) do not count.
                    List<ConversationContact> sortedContacts = model.ConversationContacts
                        .OrderByDescending(x => x.Messages.Count(m => m.Recovered && m.IsVisible))
                        .ThenBy(x => x.Name)
                        .ThenBy(x => x.Phone)
                        .ThenBy(x => x.Email)
                        .ToList();
                    // Moves items in place rather than replacing the collection. Items before i
                    // are already placed, so each found index is i or later: [A, B, C] sorted to
                    // [B, C, A] moves B from 1 to 0, giving [B, A, C], then C from 2 to 1, and A
                    // is already at 2.
                    for (int i = 0; i < sortedContacts.Count; i++)
                    {
                        int currentIndex = model.ConversationContacts.IndexOf(sortedContacts[i]);
                        if (currentIndex != i)
                        {
                            model.ConversationContacts.Move(currentIndex, i);
                        }
                    }
                });
        }

        /// <summary>
        /// Reads one group's messages through the caller's open connection and appends them to the
        /// conversation in query order, newest first. Each message gets text, country, row id,
        /// service, id, flags and date, links back to the conversation, and is counted in
        /// retrieved.
        /// </summary>
        public void LoadConversationMessages(ConversationContact conversationContact, SQLiteConnection con, ref BackgroundWorker sender, ref IDeviceInfo device)
        {
            // DATETIME with 'unixepoch' and 'localtime' turns message.date, taken as seconds since
            // 1970, into local time. GM_ADDRESS is a scalar subquery, so SQLite yields one member
            // address even for groups with several. Ties on date fall back to ROWID.
            string query = "SELECT " +
                                  "message.ROWID AS MSG_ROW_ID, " +
                                  "message.address AS MSG_ADDRESS, " +
                                  "message.text, message.flags, message.group_id, " +
                                  "message.country AS MSG_COUNTRY, " +
                                  "DATETIME(message.[date], 'unixepoch', 'localtime') AS DATETIME_MSGDATE " +
                                  ", (SELECT group_member.address FROM group_member WHERE group_member.group_id = message.group_id) AS GM_ADDRESS " +
                    "FROM message where message.group_id=@GroupId " +
                    "order by message.[date] desc, message.ROWID";

            using (SQLiteCommand cmd = new SQLiteCommand(con))
            {
                cmd.CommandText = query;
                cmd.Prepare();
                cmd.Parameters.AddWithValue("@GroupId", conversationContact.GroupId);
                using (SQLiteDataReader dataR = cmd.ExecuteReader())
                {
                    while (dataR.Read())
                    {
                        // The direct cast needs MSG_ROW_ID to come back as a 64-bit integer.
                        IPhoneRecovery.Models.Messages.Message message = new IPhoneRecovery.Models.Messages.Message
                        {
                            Recovered = false,
                            Text = dataR.GetStringOrHyphen("text"),
                            Country = dataR.GetStringOrHyphen("MSG_COUNTRY"),
                            RowId = (Int64)dataR["MSG_ROW_ID"]
                        };

                        string recipient = dataR.GetStringOrHyphen("MSG_ADDRESS");
                        // An empty message address (read as a hyphen) marks the message as SMS;
                        // otherwise it is treated as iMessage, and only then are the flags read.
                        if (string.IsNullOrEmpty(recipient) || recipient == StringUtils.EmptyStringHyphen)
                        {
                            message.Service = "SMS";
                            // For SMS the id is the group member address from the subquery rather
                            // than the message's own address.
                            message.Id = dataR.GetStringOrHyphen("GM_ADDRESS");
                        }
                        else
                        {
                            message.Service = "iMessage";
                            message.Id = recipient;
                            
                            //sent: 3, 33, 35
                            int? flags = dataR.GetInt32OrNull("flags");
                            message.Flags = flags;
                            // flags is a nullable int, so Equals with a boxed int is false for
                            // null; a message without flags keeps IsFromMe at its default.
                            if (flags.Equals(3) || flags.Equals(33) || flags.Equals(35))
                            {
                                message.IsFromMe = true;
                            }
                        }

                        DateTime? messageSendDateTime = dataR.GetDateTimeOrNull("DATETIME_MSGDATE");
                        // A null date leaves Date unassigned, while a date equal to either offset
                        // becomes a hyphen.
                        if (messageSendDateTime != null)
                        {
                            if (!messageSendDateTime.Value.Equals(DateUtils.IOSDateTimeOffset) && !messageSendDateTime.Value.Equals(DateUtils.UnixDateTimeOffset))
                            {//had to look for epoch and iOS datetime startoffset because receive and read, bot do not have 
                                //date associated with them when they should.
                                message.Date = DateUtils.DateTimeToString(messageSendDateTime.Value);
                            }
                            else
                            { message.Date = StringUtils.EmptyStringHyphen; }
                        }

                        message.ConversationContact = conversationContact;

                        // retrieved spans all groups, so outside ScanAll only the first 20
                        // messages of the run become visible: 15 in the first group leaves 5
                        // visible in the second. Hidden messages are still added and counted.
                        regionsService.CurrentDispatcher.Invoke(() =>
                            {
                                if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.ScanAll) ||
                                    retrieved < 20)
                                {
                                    message.IsVisible = true;
                                    message.IsActivated = ResolveIfActivated();
                                }

                                conversationContact.Messages.Add(message);
                                retrieved++;
                            });
                    }
                }
            }
        }
    }
}
