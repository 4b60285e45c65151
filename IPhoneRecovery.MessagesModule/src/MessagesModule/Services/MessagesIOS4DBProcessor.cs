/*
 * Reads the messages SQLite database from a device backup, loads its conversations into the
 * messages list view model, adds messages found by MessagesIOS4SQLiteRecovery, and publishes
 * counts to the view and the scan report. Process drives the run: it collects the distinct group
 * ids, builds one ConversationContact per group from its member addresses (matched against the
 * contacts list where possible), loads that group's messages through LoadConversationMessages, and
 * then calls RecoverDeletedMessages. The retrieved and recovered counters and the buttonEnabled
 * flag are shared across these calls and reset at the start of Process, so the methods are meant
 * to run in that order within one Process call. Additions to view-model collections and calls on
 * views go through the UI dispatcher, while database reads stay on the background worker's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.ContactsModule.ContactsList;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Utils;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Models.Messages;
using IPhoneRecovery.Models.ReportInfo;
using IPhoneRecovery.MessagesModule.MessagesButton;
using IPhoneRecovery.MessagesModule.MessagesList;
using IPhoneRecovery.Util;


namespace IPhoneRecovery.MessagesModule.Services
{
    /// <summary>
    /// Keeps per-run state in instance fields (counters, flag and last recovery result), so two
    /// Process calls running at once on one instance would share and overwrite the same values.
    /// </summary>
    public class MessagesIOS4DBProcessor : AbstractIOSDBProcessor, IMessagesIOS4Processor
    {
        /// <summary>
        /// File name of the messages database inside the backup folder; ConnectionFileFullPath
        /// joins it to the device's backup location.
        /// </summary>
        private const string MessagesSqliteDbName = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";

        /// <summary>
        /// Messages from the most recent recovery run; RecoverDeletedMessages replaces it only when
        /// runRecoveryAlgorithm is true, and otherwise iterates whatever an earlier run left here.
        /// </summary>
        private List<Message> recoveredFiltered;

        /// <summary>
        /// Count of recovered messages attached to conversations in the current run; outside
        /// license mode it limits visibility to the first five and it feeds the trial text and
        /// report.
        /// </summary>
        private int recovered;
        /// <summary>
        /// Count of database messages loaded in the current run, summed across all groups; outside
        /// license mode only the first 20 loaded are made visible.
        /// </summary>
        private int retrieved;

        private readonly IEventAggregator eventAggregator;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IRegionsService regionsService;
        private IMessagesButtonView messagesButtonView;
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;

        // flag that will be set when the data in connection data files can be loaded into the views
        private bool buttonEnabled = false;

        /// <summary>
        /// Only stores the injected services; the list view models and views are resolved from
        /// ServiceLocator later, when Process runs.
        /// </summary>
        public MessagesIOS4DBProcessor(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IRegionsService regionsService,
            IMessagesButtonView messagesButtonView, IDeviceLicenseManagementService deviceLicenseManagementService)
        {
            this.eventAggregator = eventAggregator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.regionsService = regionsService;
            this.messagesButtonView = messagesButtonView;
            this.deviceLicenseManagementService = deviceLicenseManagementService;
        }

        /// <summary>
        /// Builds a valid file path for the messages DB inside the device backup
        /// </summary>
        /// <param name="device">The device object to get the backup path for</param>
        /// <returns>A string containing the path</returns>
        public string ConnectionFileFullPath(ref IDeviceInfo device)
        {
            // For a backup location such as C:\Backups\dev1 the result is that folder followed by
            // the fixed database file name.
            return Path.Combine(device.BackupLocation, MessagesSqliteDbName);
        }

        /// <summary>
        /// Processes the message database, loading the data into the messages view model
        /// </summary>
        /// <param name="device">The device object to process information for</param>
        /// <param name="sender">A background worker object that can publish updates to the UI</param>
        /// <param name="connectionString">The string that establishes the connection to the DB</param>
        public void Process(ref IDeviceInfo device, ref BackgroundWorker sender, string connectionString, bool runRecoveryAlgorithm)
        {
            // bail out if we cannot connect to the DB in question
            if (connectionString == null)
            {
                // With no connection string the button is switched to its no-data state and the
                // method returns at once, leaving the counters, flag and view models untouched.
                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                    messagesButtonView.DisableButtonNoData()));
                return;
            }

            // Reset per-run state so that the first conversation with data enables the button
            // again and the trial caps count from zero.
            buttonEnabled = false;

            retrieved = 0;
            recovered = 0;

            IMessagesListViewModel msgViewModel = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();
            IContactsListViewModel contactsViewModel = ServiceLocator.Current.GetInstance<IContactsListViewModel>();

            // All group ids are read first, on their own connection, which is closed before any
            // conversation is built.
            List<Int64> groupIdList = new List<Int64>();

            // list of available group ids
            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {
                con.Open();
                // DISTINCT with ORDER BY gives each group id once, even for groups with several
                // members, in ascending order, which sets the order in which conversations are
                // added.
                string strCommand = "SELECT distinct(group_id) from group_member order by group_id";

                using (SQLiteCommand commandQuery = new SQLiteCommand(con))
                {
                    commandQuery.CommandText = strCommand;
                    commandQuery.Prepare();

                    using (SQLiteDataReader recordSet = commandQuery.ExecuteReader())
                    {
                        while (recordSet.Read())
                        {
                            // Cancellation stops reading further group ids; the ids already
                            // collected are still processed by the loop below.
                            if (sender.CancellationPending) { break; }

                            Int64 groupIdListItem = recordSet.GetInt64("group_id");
                            groupIdList.Add(groupIdListItem);
                        }
                    }
                }
            }

            // Each group gets a fresh connection that stays open while its members are read, its
            // contact is built and its messages are loaded, and is disposed before the next group.
            foreach (var groupId in groupIdList)
            {
                // Addresses for that group id sender and receiver ids 
                List<GroupMember> groupMembers = new List<GroupMember>();
                using (SQLiteConnection con = new SQLiteConnection(connectionString))
                {
                    con.Open();
                    // The group id is bound as a parameter rather than concatenated into the SQL
                    // text.
                    string strCommand = "SELECT address, country from group_member where group_id=@GroupId";

                    using (SQLiteCommand commandQuery = new SQLiteCommand(con))
                    {
                        commandQuery.CommandText = strCommand;
                        commandQuery.Parameters.AddWithValue("@GroupId", groupId);
                        commandQuery.Prepare();

                        using (SQLiteDataReader recordSet = commandQuery.ExecuteReader())
                        {
                            while (recordSet.Read())
                            {
                                if (sender.CancellationPending) { break; }

                                String groupMemberAddress = recordSet.GetStringOrEmpty("address");
                                String groupMemberCountry = recordSet.GetStringOrEmpty("country");

                                groupMembers.Add(new GroupMember()
                                                     {
                                                         Country = groupMemberCountry,
                                                         Address = groupMemberAddress
                                                     });
                            }
                        }
                    }

                    ConversationContact conversationContact = null;
                    // The contact object is created on the UI thread; Invoke waits for the
                    // delegate to finish, so the variable is assigned before the next line uses
                    // it.
                    regionsService.CurrentDispatcher.Invoke(new Action(() =>
                        conversationContact = new ConversationContact()));

                    conversationContact.GroupId = groupId;

                    // Each member adds either details from a matched contact or its own raw
                    // address, so a group with two members can fill the contact with two phone
                    // numbers or a number and an email.
                    foreach (GroupMember groupMember in groupMembers)
                    {
                        bool contactFound = false;

                        // An address is tried as a phone number first; only addresses not
                        // recognised as phone numbers are tried as email addresses, and other
                        // addresses go straight to the unmatched case.
                        if (PhoneNumberUtils.IsPhoneNumber(groupMember.Address))
                        {
                            Contact contact = FindContactFromContactsListByPhoneNumber(groupMember.Address, ref sender);
                            if (contact != null)
                            {
                                contactFound = true;
                                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                                    {
                                        // For a phone match the member's own address is stored as
                                        // the number, while the email text and full name come from
                                        // the matched contact; empty values are skipped.
                                        conversationContact.PhoneNumbers.Add(new ContactPhoneNumber { PhoneNumber = groupMember.Address });
                                        if (!string.IsNullOrEmpty(contact.ContactEmailAddressesText))
                                        {
                                            conversationContact.Emails.Add(contact.ContactEmailAddressesText);
                                        }
                                        if (!string.IsNullOrEmpty(contact.FullName))
                                        {
                                            conversationContact.Names.Add(contact.FullName);
                                        }
                                        // buttonEnabled makes EnableButton run once per Process
                                        // run, on the first member that yields data.
                                        if (!buttonEnabled)
                                        {
                                            messagesButtonView.EnableButton();
                                            buttonEnabled = true;
                                        }
                                        // The first conversation that gets any details becomes the
                                        // selection, even before it is added to
                                        // ConversationContacts further down; later conversations
                                        // leave the selection unchanged.
                                        if (msgViewModel.SelectedConversationContact == null)
                                        {
                                            msgViewModel.SelectedConversationContact = conversationContact;
                                        }
                                    }));
                            }
                        }
                        else if (EmailUtils.IsEmailAddress(groupMember.Address))
                        {
                            Contact contact = FindContactFromContactsListByEmailAddress(groupMember.Address, ref sender);
                            if (contact != null)
                            {
                                contactFound = true;
                                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                                    {
                                        // For an email match the phone numbers text and full name
                                        // come from the matched contact, each only when not empty.
                                        if (!string.IsNullOrEmpty(contact.ContactNumbersText))
                                        {
                                            conversationContact.PhoneNumbers.Add(new ContactPhoneNumber
                                            {
                                                PhoneNumber = contact.ContactNumbersText
                                            });
                                        }
                                        if (!string.IsNullOrEmpty(contact.FullName))
                                        {
                                            conversationContact.Names.Add(contact.FullName);
                                        }
                                        if (!buttonEnabled)
                                        {
                                            messagesButtonView.EnableButton();
                                            buttonEnabled = true;
                                        }
                                        if (msgViewModel.SelectedConversationContact == null)
                                        {
                                            msgViewModel.SelectedConversationContact = conversationContact;
                                        }
                                    }));
                            }
                        }

                        // An unmatched address is stored raw and filed by the same tests: a phone
                        // number under PhoneNumbers, an email under Emails, and anything else,
                        // such as a sender name like "Bank", under Names.
                        if (!contactFound)
                        {
                            regionsService.CurrentDispatcher.Invoke(new Action(() =>
                                {
                                    if (PhoneNumberUtils.IsPhoneNumber(groupMember.Address))
                                    {
                                        conversationContact.PhoneNumbers.Add(new ContactPhoneNumber()
                                        {
                                            PhoneNumber = groupMember.Address
                                        });
                                    }
                                    else if (EmailUtils.IsEmailAddress(groupMember.Address))
                                    {
                                        conversationContact.Emails.Add(groupMember.Address);
                                    }
                                    else
                                    {
                                        conversationContact.Names.Add(groupMember.Address);
                                    }

                                    if (!buttonEnabled)
                                    {
                                        messagesButtonView.EnableButton();
                                        buttonEnabled = true;
                                    }
                                }));
                        }
                    }

                    // Messages are loaded on this group's still-open connection after the
                    // contact's details are complete, and each message keeps a reference to this
                    // contact.
                    this.LoadConversationMessages(conversationContact, con, ref sender, ref device);

                    // The contact is added to the list only after its messages are loaded, so the
                    // list receives it with its messages already attached.
                    regionsService.CurrentDispatcher.Invoke(new Action(() =>
                        msgViewModel.ConversationContacts.Add(conversationContact)));
                }
            }

            // recover replaced messages
            this.RecoverDeletedMessages(ref device, ref sender, runRecoveryAlgorithm);


            // The summary runs on the UI thread after recovery, so both counters include every
            // message loaded and recovered in this run.
            regionsService.CurrentDispatcher.Invoke(new Action(() =>
            {
                // The check runs after recovery, so conversations created for unmatched recovered
                // messages also keep the button enabled.
                if (msgViewModel.ConversationContacts.Count == 0)
                {
                    messagesButtonView.DisableButtonNoData();
                }

                IMessagesListView view = ServiceLocator.Current.GetInstance<IMessagesListView>();
                int displayedRecoveredCount = 0;
                int displayedRetrievedCount = 0;

                // In trial mode the displayed counts are capped at 20 retrieved and 5 recovered:
                // with 37 retrieved and 3 recovered the view is given 20 of 37 and 3 of 3. In a
                // mode that is neither trial nor license both displayed counts stay at zero.
                if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.TrialMode))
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
                    
                    view.SetLicenseTextVariables(displayedRecoveredCount, recovered, displayedRetrievedCount, retrieved);
                    view.SetLicenseText(false);
                    view.SetVisibilityLicenseText(true);
                }
                else if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.LicenseMode))
                {
                    displayedRecoveredCount = recovered;
                    displayedRetrievedCount = retrieved;
                    view.SetVisibilityLicenseText(false);
                }

                IScanReportDialogWindowViewModel scanReportDialogWindowViewModel = ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();

                // One report entry per Process call carries both the real and the displayed
                // counts, so the report can show how many were held back.
                scanReportDialogWindowViewModel.ReportInfos.Add(new ReportInfo()
                                                                    {
                                                                        OrderIndex = 1,
                                                                        ModuleName = "Messages",
                                                                        RetrievedCount = retrieved,
                                                                        DisplayedRetrievedCount = displayedRetrievedCount,
                                                                        RecoveredCount = recovered,
                                                                        DisplayedRecoveredCount = displayedRecoveredCount
                                                                    });
            }));
        }

        /// <summary>
        /// Recovers any messages that we can find that were seemingly deleted
        /// </summary>
        /// <param name="device">The device object</param>
        /// <param name="sender">A background worker object that can publish updates to the UI</param>
        public void RecoverDeletedMessages(ref IDeviceInfo device, ref BackgroundWorker sender, bool runRecoveryAlgorithm)
        {
            // Recovered messages are attached to the conversations Process has already placed in
            // this view model.
            IMessagesListViewModel viewModel = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();

            // Recovery reads the database file through its backup path, not through the connection
            // string used for normal loading.
            if (runRecoveryAlgorithm)
            {
                MessagesIOS4SQLiteRecovery messagesRecovery = new MessagesIOS4SQLiteRecovery();
                messagesRecovery.DoRecovery(this.ConnectionFileFullPath(ref device), ref sender);

                recoveredFiltered = messagesRecovery.RecoveredFiltered;
            }

            int unknownConversationContactCounter = 1;

            foreach (Message recoveredMessage in recoveredFiltered)
            {
                // Cancellation stops attaching further recovered messages, but the sort at the end
                // still runs on what is already in the list.
                if (sender.CancellationPending) { break; }

                bool contactFound = false;

                // A recovered message is matched against the conversation contacts already built,
                // by phone number, by email or, for any other address, by name, using the same
                // tests as the member matching in Process.
                if (PhoneNumberUtils.IsPhoneNumber(recoveredMessage.Address))
                {
                    // Contact
                    ConversationContact contact = FindContactFromConversationContactsListByPhoneNumber(recoveredMessage.Address, ref sender);
                    if (contact != null)
                    {
                        contactFound = true;
                        regionsService.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            recoveredMessage.ConversationContact = contact;
                            // Outside license mode only the first five recovered messages are made
                            // visible: recovered is checked before it is incremented, so values 0
                            // to 4 pass and the sixth message, seen with recovered at 5, stays
                            // hidden.
                            if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.LicenseMode) || recovered < 5)
                            {
                                recoveredMessage.IsVisible = true;
                                recoveredMessage.IsActivated = ResolveIfActivated();
                            }
                            // Inserting at index 0 places recovered messages ahead of the messages
                            // loaded from the database.
                            contact.Messages.Insert(0, recoveredMessage);
                            recovered++;
                            // ContainsDeletedMessage marks the conversation so that the message
                            // list can tell it holds recovered content.
                            contact.ContainsDeletedMessage = true;
                        }));
                    }

                }
                else if (EmailUtils.IsEmailAddress(recoveredMessage.Address))
                {
                    // Contact
                    ConversationContact contact = FindContactFromConversationContactsListByEmailAddress(recoveredMessage.Address, ref sender);
                    if (contact != null)
                    {
                        contactFound = true;
                        regionsService.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            recoveredMessage.ConversationContact = contact;
                            if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.LicenseMode) || recovered < 5)
                            {
                                recoveredMessage.IsVisible = true;
                                recoveredMessage.IsActivated = ResolveIfActivated();
                            }
                            contact.Messages.Insert(0, recoveredMessage);
                            recovered++;
                            contact.ContainsDeletedMessage = true;
                        }));
                    }
                }
                else
                {
                    // Contact
                    ConversationContact contact = FindContactFromConversationContactsListByName(recoveredMessage.Address, ref sender);
                    if (contact != null)
                    {
                        contactFound = true;
                        regionsService.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            recoveredMessage.ConversationContact = contact;
                            if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.LicenseMode) || recovered < 5)
                            {
                                recoveredMessage.IsVisible = true;
                                recoveredMessage.IsActivated = ResolveIfActivated();
                            }
                            contact.Messages.Insert(0, recoveredMessage);
                            recovered++;
                            contact.ContainsDeletedMessage = true;
                        }));
                    }
                }

                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    // add a new contact to the list for each recovered message
                    // whose sender does not exist in the iphone SQLite DB yet
                    if (!contactFound)
                    {
                        string unknownConversationContactName = "Unknown " + unknownConversationContactCounter++;


                        ConversationContact conversationContact = new ConversationContact();

                        if (PhoneNumberUtils.IsPhoneNumber(recoveredMessage.Address))
                        {
                            conversationContact.PhoneNumbers.Add(new ContactPhoneNumber()
                                                                     {
                                                                         PhoneNumber = recoveredMessage.Address
                                                                     });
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
                        // The same five-message visibility cap applies here, checked before
                        // recovered is incremented below.
                        if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.LicenseMode) || recovered < 5)
                        {
                            recoveredMessage.IsVisible = true;
                            recoveredMessage.IsActivated = ResolveIfActivated();
                        }
                        conversationContact.Messages.Insert(0, recoveredMessage);
                        conversationContact.ContainsDeletedMessage = true;
                        viewModel.ConversationContacts.Insert(0, conversationContact);

                        recovered++;

                        // A run whose only data comes from recovery still enables the button here,
                        // through the same once-per-run flag.
                        if (!buttonEnabled)
                        {
                            messagesButtonView.EnableButton();
                            buttonEnabled = true;
                        }
                    }
                }));
            }

            regionsService.CurrentDispatcher.Invoke(new Action(() =>
            {
                // Contacts are ordered by how many recovered, visible messages they hold, most
                // first, with ties broken by Name, then Phone, then Email.
                var sortedContacts = viewModel.ConversationContacts.OrderByDescending(x => x.Messages.Count(m => m.Recovered && m.IsVisible))
                        .ThenBy(x => x.Name)
                        .ThenBy(x => x.Phone)
                        .ThenBy(x => x.Email)
                        .ToList();
                // Each pass moves the contact that belongs at position i into place; positions
                // before i are already final, so after the last pass the list matches
                // sortedContacts while keeping the same collection and contact objects.
                for (int i = 0; i < sortedContacts.Count; i++)
                    viewModel.ConversationContacts.Move(viewModel.ConversationContacts.IndexOf(sortedContacts[i]), i);
            }));
        }

        /// <summary>
        /// Reads every message of one group on the caller's open connection, converts each row into
        /// a Message tied to the given contact, and adds it to that contact on the UI thread while
        /// counting it in retrieved.
        /// </summary>
        public void LoadConversationMessages(ConversationContact conversationContact, SQLiteConnection con, ref BackgroundWorker sender, ref IDeviceInfo device)
        {
            // The stored date is converted from Unix seconds to a local date-time string;
            // GM_ADDRESS takes the group member's address through a scalar subquery, which SQLite
            // resolves to the first matching row. Rows are returned newest first, with ties
            // ordered by ROWID.
            string strMsgCommand = "SELECT message.ROWID AS MSG_ROW_ID, message.address AS MSG_ADDRESS, message.text, message.flags, message.group_id, message.country AS MSG_COUNTRY," +
                                   " DATETIME(message.[date], 'unixepoch', 'localtime') AS DATETIME_MSGDATE" +
                                   ", (SELECT group_member.address FROM group_member WHERE group_member.group_id = message.group_id) AS GM_ADDRESS" +
                                   " FROM message where message.group_id=@GroupId order by message.[date] desc, message.ROWID";
            using (SQLiteCommand commandQueryMsg = new SQLiteCommand(con))
            {
                commandQueryMsg.CommandText = strMsgCommand;
                commandQueryMsg.Prepare();
                commandQueryMsg.Parameters.AddWithValue("@GroupId", conversationContact.GroupId);

                using (SQLiteDataReader recordSetMsg = commandQueryMsg.ExecuteReader())
                {
                    while (recordSetMsg.Read())
                    {
                        Message message = new Message();
                        // Loaded messages are marked as not recovered, so the final sort in
                        // RecoverDeletedMessages counts only messages added by recovery.
                        message.Recovered = false;

                        message.Text = recordSetMsg.GetStringOrHyphen("text");
                        message.Country = recordSetMsg.GetStringOrHyphen("MSG_COUNTRY");
                        // ROWID is a 64-bit SQLite integer, so it is read as a long.
                        message.RowId = (long)recordSetMsg["MSG_ROW_ID"];
                        String address = recordSetMsg.GetStringOrHyphen("MSG_ADDRESS");
                        // Only an empty address (read as a hyphen) takes the SMS branch; any other
                        // value is treated as iMessage and used as the message id.
                        if (string.IsNullOrEmpty(address) || address == StringUtils.EmptyStringHyphen)
                        {
                            // SMS
                            message.Service = "SMS";
                            // For SMS rows the group member's address serves as the message id,
                            // because the message's own address is empty.
                            message.Id = recordSetMsg.GetStringOrHyphen("GM_ADDRESS");
                        }
                        else
                        {
                            // iMessage
                            message.Service = "iMessage";
                            message.Id = address;

                            // Only the flag values 3, 33 and 35 mark a message as sent by the
                            // device owner; a null flag or any other value leaves IsFromMe at its
                            // default.
                            int? ismefrom = recordSetMsg.GetInt32OrNull("flags");
                            message.Flags = ismefrom;

                            if (ismefrom.Equals(3) || ismefrom.Equals(33) || ismefrom.Equals(35))
                            {
                                message.IsFromMe = true;
                            }
                        }

                        // A null date leaves message.Date unset.
                        DateTime? msgDate = recordSetMsg.GetDateTimeOrNull("DATETIME_MSGDATE");
                        if (msgDate.HasValue)
                        {
                            // A date equal to either epoch constant in DateUtils is shown as a
                            // hyphen instead of as a real date.
                            if ((msgDate.Value.Equals(DateUtils.IOSDateTimeOffset)) || (msgDate.Value.Equals(DateUtils.UnixDateTimeOffset)))
                            {
                                message.Date = StringUtils.EmptyStringHyphen;
                            }
                            else
                            {
                                message.Date = DateUtils.DateTimeToString(msgDate.Value);
                            }
                        }

                        message.ConversationContact = conversationContact;

                        regionsService.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            // Outside license mode only the first 20 messages of the whole run are
                            // made visible, counted across all groups in loading order: at
                            // retrieved 19 a message is shown, and from 20 on messages stay
                            // hidden.
                            if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.LicenseMode) || retrieved < 20)
                            {
                                message.IsVisible = true;
                                message.IsActivated = ResolveIfActivated();
                            }
                            conversationContact.Messages.Add(message);
                            retrieved++;
                        }));
                    }
                }
            }
        }
    }
}
