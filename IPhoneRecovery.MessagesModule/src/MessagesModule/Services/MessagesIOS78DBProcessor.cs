/*
 * Reads an iOS messages SQLite database from a device backup into the messages list view model,
 * then adds the records that the recovery helpers salvage from the same file. Process drives the
 * work: over one open connection it loads the chats, each chat's handles, and each chat's messages
 * and attachments. It then builds conversations for recovered handles and calls
 * RecoverDeletedMessages, which attaches recovered messages to existing or new conversations and
 * sorts the list. Every model and view change goes through the regions service dispatcher, while
 * the database reads stay on the calling thread. The retrieved and recovered counters are shared
 * across these methods; they decide which messages are visible in demo mode and feed the scan
 * report.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using System.IO;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.MessagesModule.MessagesButton;
using IPhoneRecovery.Infrastructure;
using System.ComponentModel;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Utils;



using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Presentation.Events;
using IPhoneRecovery.Models.Messages;
using IPhoneRecovery.Models.Contacts;
using Microsoft.Practices;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.MessagesModule.MessagesList;
using IPhoneRecovery.ContactsModule.Services;
using IPhoneRecovery.ContactsModule.ContactsList;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.ContactsModule;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Models.ReportInfo;
using IPhoneRecovery.Models;
namespace IPhoneRecovery.MessagesModule.Services
{
    /// <summary>
    /// Implements IMessagesIOS78Processor on top of AbstractIOSDBProcessor. One instance keeps its
    /// recovery helper objects and counters across calls, so Process resets the counters at its
    /// start, while the helpers stay the objects the constructor built.
    /// </summary>
    public class MessagesIOS78DBProcessor : AbstractIOSDBProcessor, IMessagesIOS78Processor
    {
        
        /// <summary>
        /// Name of the messages database file inside the backup folder; ConnectionFileFullPath
        /// joins it to BackupLocation.
        /// </summary>
        private const string MessagesSqliteDbName = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";

        /// <summary>
        /// One recovery helper per kind of salvaged record: handles, message GUID to row id pairs,
        /// chat rows, chat-to-handle joins, chat-to-message joins and the messages themselves.
        /// RecoverDeletedMessages cross-links their RecoveredFiltered lists to find which
        /// conversation a deleted message belongs to.
        /// </summary>
        MessageHandlesSQLiteRecovery recoveryHandles;
        MessageGuidAndRowIdConnectionSQLiteRecovery recoveryMsgGuidAndRowIdConnection;
        MessageChatGuidAndChatIdHandleConnectionSQLiteRecovery recoveryMsgChatGuidAndChatIdHandle;
        MessageChatHandleJoinSQLiteRecovery recoveryChatHandleJoin;
        MessageChatMessageJoinSQLiteRecovery recoveryChatMessageJoin;
        MessagesSQLiteRecovery recovery;
       

        /// <summary>
        /// These count the deleted messages placed and the live messages loaded during the current
        /// Process run. Both are reset at its start, are changed only inside dispatcher delegates,
        /// and are compared against the demo limits of 5 and 20.
        /// </summary>
        int recovered;
        int retrieved;


        IEventAggregator eventAggregator;
        IApplicationConfigurationLoader applicationConfigurationLoader;
        IApplicationSettings applicationSettings;
        IRegionsService regionsService;
        IMessagesButtonView messagesButtonView;
        readonly IDeviceLicenseManagementService deviceLicenseManagementService;
        /// <summary>
        /// Set once EnableButton has been called in this run, so later matches don't call it again;
        /// Process resets it to false.
        /// </summary>
        private bool buttonEnabled;

        



        /// <summary>
        /// Stores the injected services and creates the six recovery helpers once; nothing is read
        /// from disk until Process runs.
        /// </summary>
        public MessagesIOS78DBProcessor(IEventAggregator eventAggregator,
                                 IApplicationConfigurationLoader applicationConfigurationLoader,
                                 IApplicationSettings applicationSettings,
                                 IRegionsService regionsService,
                                 IMessagesButtonView messagesButtonView,
                                 IDeviceLicenseManagementService deviceLicenseManagementService)
        {
            this.eventAggregator = eventAggregator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.regionsService = regionsService;
            this.messagesButtonView = messagesButtonView;
            this.deviceLicenseManagementService = deviceLicenseManagementService;
            this.recoveryHandles = new MessageHandlesSQLiteRecovery();
            this.recoveryMsgGuidAndRowIdConnection = new MessageGuidAndRowIdConnectionSQLiteRecovery();
            this.recoveryMsgChatGuidAndChatIdHandle = new MessageChatGuidAndChatIdHandleConnectionSQLiteRecovery();
            this.recoveryChatHandleJoin = new MessageChatHandleJoinSQLiteRecovery();
            this.recoveryChatMessageJoin = new MessageChatMessageJoinSQLiteRecovery();
            this.recovery = new MessagesSQLiteRecovery();

            
            
        }


        
        #region IMessagesIOS78Processor Members


        /// <summary>
        /// Builds the path of the messages database file under the device's backup folder. Every
        /// DoRecovery call receives this path, while the live reads use the connection string
        /// instead.
        /// </summary>
        public string ConnectionFileFullPath(ref IDeviceInfo device)
        {
            
            return Path.Combine(device.BackupLocation, MessagesSqliteDbName);
        }


        public void Process(ref IDeviceInfo device, ref BackgroundWorker sender , string connectionString, bool runRecoveryAlgorithm)
        {
            // A null connection string means there is nothing to read. The messages button is
            // switched to its no-data state and the method returns: no counters are reset and no
            // recovery runs.
            if (connectionString == null)
            {
                regionsService.CurrentDispatcher.Invoke(new Action(
                    () =>
                    {
                        messagesButtonView.DisableButtonNoData();
                    }
                    ));
                return;
            }
            // The counters and the button flag are reset per run because the instance outlives a
            // single call.
            this.buttonEnabled = false;
            retrieved = 0;
            recovered = 0;


            // RecoverDeletedMessages fetches the same view model again, so both methods write into
            // one ConversationContacts collection.
            var model = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();
            var contactListModel = ServiceLocator.Current.GetInstance<IContactsListViewModel>();



            #region get available chats
            List<MessageChat> chats = new List<MessageChat>();

            // One connection serves the chat query, every per-chat handle query, and all message
            // and attachment queries. It is disposed only after the last chat has been added to
            // the model.
            using (SQLiteConnection con = new SQLiteConnection(connectionString))
            {


                con.Open();



                // Chats come back sorted by chat_identifier, which sets the order in which
                // conversations are first added to the model, before the final sort.
                string stmtchat = "SELECT ROWID, chat_identifier, account_id from chat order by chat_identifier";

                using (SQLiteCommand cmd = new SQLiteCommand(con))
                {
                    cmd.CommandText = stmtchat;

                    cmd.Prepare();

                    // This reader is disposed before the per-chat queries below reuse the same
                    // connection.
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {

                            // Cancellation only stops reading further chat rows; chats already
                            // read still get their handles and messages loaded below.
                            if (sender.CancellationPending)
                                break;
                            long rowId = rdr.GetInt64("ROWID");
                            string chatIdentifier = rdr.GetStringOrEmpty("chat_identifier");
                            string accountId = rdr.GetStringOrEmpty("account_id");


                            chats.Add(new MessageChat() { RowId = rowId, ChatIdentifier = chatIdentifier, AccountId = accountId });


                        }
                    }
                }

                #endregion

                #region get handles preconfigured for group chat purposes
                // Each chat becomes one ConversationContact. Its handles are read, classified and
                // matched to address book entries, its messages are loaded, and only then is it
                // added to the model.
                foreach (var item in chats)
                {

                    // Joins chat_handle_join to handle, so each participant handle of the chat
                    // yields one row; the chat's ROWID is bound to @CHAT_ID.
                    string stmthandle =
"SELECT h.ROWID, h.id, h.country, h.service from chat_handle_join chathandlejoin inner join handle h on h.ROWID = chathandlejoin.handle_id where chathandlejoin.chat_id = @CHAT_ID";

                    using (SQLiteCommand cmd = new SQLiteCommand(con))
                    {
                        cmd.Parameters.AddWithValue("@CHAT_ID", item.RowId);
                        cmd.CommandText = stmthandle;
                        cmd.Prepare();

                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                if (sender.CancellationPending)
                                    break;

                                long rowId = rdr.GetInt64("ROWID");
                                string id = rdr.GetStringOrEmpty("id");
                                string country = rdr.GetStringOrEmpty("country");
                                string service = rdr.GetStringOrEmpty("service");



                                // Handles accumulate on the MessageChat itself, and the filled
                                // chats list is later passed to RecoverDeletedMessages.
                                item.Handles.Add(new MessageHandle() { RowId = rowId, Id = id, Country = country, Service = service });


                            }
                        }
                    }



                    #endregion

                    // The contact is created inside the dispatcher delegate and read by the very
                    // next statement. This relies on Invoke running the delegate before it
                    // returns; otherwise conversationContact would still be null there.
                    ConversationContact conversationContact = null;

                    regionsService.CurrentDispatcher.Invoke(
                        new Action(
                        () =>
                        {

                            conversationContact = new ConversationContact();


                        }
                        )
                        );



                    // LoadConversationMessages binds ChatId to @CHAT_ID to pull this chat's
                    // messages.
                    conversationContact.ChatId = item.RowId;

                    #region Decide whether handle is phone number and whether we can know something about given contact
                    
                    // When an address book entry matches, the handle contributes that entry's
                    // numbers, emails and name. When none matches, the raw id is filed as a phone
                    // number, email or name according to its format.
                    foreach (var handle in item.Handles)
                    {

                        // Recovered messages find their live conversation by handle_id.
                        conversationContact.RowIds.Add(handle.RowId.ToString());

                        bool haveContactInfoFromContactsList = false;
                        // Only ids that look like phone numbers are searched by number, and
                        // email-like ids go to the email search. Any other id skips the lookup and
                        // falls through to the raw-id branch.
                        if (PhoneNumberUtils.IsPhoneNumber(handle.Id))
                        {

                            Contact cont = FindContactFromContactsListByPhoneNumber(handle.Id, ref sender);
                            if (cont != null)
                            {
                                haveContactInfoFromContactsList = true;
                                regionsService.CurrentDispatcher.Invoke(
                                    new Action(
                                    () =>
                                    {
                                        if (!string.IsNullOrEmpty(cont.ContactNumbersText))
                                        {
                                            conversationContact.PhoneNumbers.Add(new ContactPhoneNumber() { PhoneNumber = cont.ContactNumbersText });
                                        }

                                        if (!string.IsNullOrEmpty(cont.ContactEmailAddressesText))
                                        {
                                            conversationContact.Emails.Add(cont.ContactEmailAddressesText);

                                        }
                                        if (!string.IsNullOrEmpty(cont.FullName))
                                        {
                                            conversationContact.Names.Add(cont.FullName);
                                        }

                                        if (!buttonEnabled)
                                        {
                                            messagesButtonView.EnableButton();
                                            buttonEnabled = true;
                                        }

                                        // SelectedConversationContact becomes the first
                                        // conversation whose handle matched an address book entry;
                                        // conversations built only from raw ids never become the
                                        // initial selection here.
                                        if (model.SelectedConversationContact == null)
                                            model.SelectedConversationContact = conversationContact;
                                    }
                                        )
                                        );

                            }

                        }
                        else if (EmailUtils.IsEmailAddress(handle.Id))
                        {
                           


                            // Email-like ids are matched against the address book by email, and a
                            // match fills the conversation exactly as a phone match does.
                            Contact cont = FindContactFromContactsListByEmailAddress(handle.Id, ref sender);

                            if (cont != null)
                            {
                                haveContactInfoFromContactsList = true;
                                regionsService.CurrentDispatcher.Invoke(
                                    new Action(
                                    () =>
                                    {
                                        if (!string.IsNullOrEmpty(cont.ContactNumbersText))
                                        {
                                            conversationContact.PhoneNumbers.Add(new ContactPhoneNumber() { PhoneNumber = cont.ContactNumbersText });
                                        }

                                        if (!string.IsNullOrEmpty(cont.ContactEmailAddressesText))
                                        {
                                            conversationContact.Emails.Add(cont.ContactEmailAddressesText);

                                        }
                                        if (!string.IsNullOrEmpty(cont.FullName))
                                        {
                                            conversationContact.Names.Add(cont.FullName);
                                        }
                                        if (!buttonEnabled)
                                        {
                                            messagesButtonView.EnableButton();
                                            buttonEnabled = true;
                                        }

                                        if (model.SelectedConversationContact == null)
                                            model.SelectedConversationContact = conversationContact;
                                    }
                                        )
                                        );

                               

                            }

                        }

                        // Reached when the id was neither matched nor searchable. The id is
                        // classified again inside the delegate: a phone-like id lands in
                        // PhoneNumbers, an email-like one in Emails, and any other in Names.
                        if (!haveContactInfoFromContactsList)
                        {
                                regionsService.CurrentDispatcher.Invoke(
                                  new Action(
                                  () =>
                                  {

                                      if (PhoneNumberUtils.IsPhoneNumber(handle.Id))
                                      {
                                          conversationContact.PhoneNumbers.Add(new ContactPhoneNumber() { PhoneNumber = handle.Id });

                                      }
                                      else if (EmailUtils.IsEmailAddress(handle.Id))
                                      {
                                          conversationContact.Emails.Add(handle.Id);

                                      }
                                      else
                                      {
                                          conversationContact.Names.Add(handle.Id);

                                      }

                                      
                                          if (!buttonEnabled)
                                          {
                                          messagesButtonView.EnableButton();
                                          buttonEnabled = true;
                                          }
                                  }
                                      )
                                      );

                              
                        } 
                        
                    }

                    #endregion


                    #region Load Conversation Messages
                    // Messages are loaded before the contact is added to the model, so the
                    // conversation arrives with its messages in place. This call also advances
                    // retrieved, which governs demo visibility for later chats.
                    LoadConversationMessages(conversationContact, con, ref sender, ref device);
                    #endregion


                    regionsService.CurrentDispatcher.Invoke(
                        new Action(
                        () =>
                        {

                            model.ConversationContacts.Add(conversationContact);


                        }
                        )
                        );

                }

            }

            #region RECOVERY


            #region Deleted CHAT HANDLE recover process

            #region Handles recovery
            // The recovery scan reads the database file by path, not through the connection, which
            // is closed by now. When runRecoveryAlgorithm is false, the loop below still reads
            // RecoveredFiltered from the helper built in the constructor, without a new scan.
            if (runRecoveryAlgorithm)
                recoveryHandles.DoRecovery(ConnectionFileFullPath(ref device), ref sender);




            // Holds the conversation built for the previous recovered handle. A handle whose Id
            // equals that conversation's PhoneNumberHandleId joins it instead of starting a new
            // one. Only the directly preceding conversation is compared, so handles A (row 7), A
            // (row 9), B (row 3) give one conversation for A with RowIds "7" and "9", then one for
            // B.
            ConversationContact conversationContactForRecoveredHandles = null;

            // Each recovered handle joins or starts a conversation, then adds address book details
            // or its raw id, as in the live-chat loop.
            foreach (var recMsgHandleConn in recoveryHandles.RecoveredFiltered)
            {
                bool createNewConversationContact = true;
                if (conversationContactForRecoveredHandles != null)
                {
                    if (conversationContactForRecoveredHandles.PhoneNumberHandleId.Equals(recMsgHandleConn.Id))
                    {
                        createNewConversationContact = false;
                    }
                }

                bool haveContactInfoFromContactsList = false;

                if (PhoneNumberUtils.IsPhoneNumber(recMsgHandleConn.Id))
                {

                    Contact cont = FindContactFromContactsListByPhoneNumber(recMsgHandleConn.Id, ref sender);
                    if (cont != null)
                    {
                        haveContactInfoFromContactsList = true;
                        // With an address book match, the conversation is created or extended
                        // inside the delegate and createNewConversationContact is cleared there.
                        // The outer value is read again only by the raw-id branch, which this case
                        // skips.
                        regionsService.CurrentDispatcher.Invoke(
                            new Action(
                            () =>
                            {
                                // Guards against double adding of conversationContact in floor recovery


                                if (createNewConversationContact)
                                {
                                    conversationContactForRecoveredHandles = new ConversationContact();
                                    conversationContactForRecoveredHandles.PhoneNumberHandleId = recMsgHandleConn.Id;
                                    conversationContactForRecoveredHandles.RowIds.Add(recMsgHandleConn.RowId.ToString());
                                    createNewConversationContact = false;
                                }
                                else
                                {
                                    conversationContactForRecoveredHandles.RowIds.Add(recMsgHandleConn.RowId.ToString());

                                }

                                if (!string.IsNullOrEmpty(cont.ContactNumbersText))
                                {
                                    conversationContactForRecoveredHandles.PhoneNumbers.Add(new ContactPhoneNumber() { PhoneNumber = cont.ContactNumbersText });
                                }

                                if (!string.IsNullOrEmpty(cont.ContactEmailAddressesText))
                                {
                                    conversationContactForRecoveredHandles.Emails.Add(cont.ContactEmailAddressesText);

                                }
                                if (!string.IsNullOrEmpty(cont.FullName))
                                {
                                    conversationContactForRecoveredHandles.Names.Add(cont.FullName);
                                }

                                if (!buttonEnabled)
                                {
                                    messagesButtonView.EnableButton();
                                    buttonEnabled = true;
                                }

                            }
                                )
                                );

                    }

                }
                else if (EmailUtils.IsEmailAddress(recMsgHandleConn.Id))
                {
                   
                    Contact cont = FindContactFromContactsListByEmailAddress(recMsgHandleConn.Id, ref sender);

                    if (cont != null)
                    {
                        haveContactInfoFromContactsList = true;
                        regionsService.CurrentDispatcher.Invoke(
                            new Action(
                            () =>
                            {
                                // Guards against double adding of conversationContact in floor recovery

                                if (createNewConversationContact)
                                {
                                    conversationContactForRecoveredHandles = new ConversationContact();
                                    conversationContactForRecoveredHandles.PhoneNumberHandleId = recMsgHandleConn.Id;
                                    conversationContactForRecoveredHandles.RowIds.Add(recMsgHandleConn.RowId.ToString());
                                    createNewConversationContact = false;
                                }
                                else
                                {
                                    conversationContactForRecoveredHandles.RowIds.Add(recMsgHandleConn.RowId.ToString());

                                }

                                if (!string.IsNullOrEmpty(cont.ContactNumbersText))
                                {
                                    conversationContactForRecoveredHandles.PhoneNumbers.Add(new ContactPhoneNumber() { PhoneNumber = cont.ContactNumbersText });
                                }

                                if (!string.IsNullOrEmpty(cont.ContactEmailAddressesText))
                                {
                                    conversationContactForRecoveredHandles.Emails.Add(cont.ContactEmailAddressesText);

                                }
                                if (!string.IsNullOrEmpty(cont.FullName))
                                {
                                    conversationContactForRecoveredHandles.Names.Add(cont.FullName);
                                }
                                if (!buttonEnabled)
                                {
                                    messagesButtonView.EnableButton();
                                    buttonEnabled = true;
                                }

                            }
                                )
                                );

                    }

                }

                // Without a match, the conversation is created or extended on the calling thread
                // and only its contact details go through the dispatcher. The raw id is filed by
                // format as in the live-chat loop.
                if (!haveContactInfoFromContactsList)
                {
                    // Guards against double adding of conversationContact in floor recovery
                    if (createNewConversationContact)
                    {
                        conversationContactForRecoveredHandles = new ConversationContact();
                        conversationContactForRecoveredHandles.PhoneNumberHandleId = recMsgHandleConn.Id;
                        conversationContactForRecoveredHandles.RowIds.Add(recMsgHandleConn.RowId.ToString());

                    }
                    else
                    {

                        conversationContactForRecoveredHandles.RowIds.Add(recMsgHandleConn.RowId.ToString());

                    }


                    regionsService.CurrentDispatcher.Invoke(
                      new Action(
                      () =>
                      {

                          if (PhoneNumberUtils.IsPhoneNumber(recMsgHandleConn.Id))
                          {
                              conversationContactForRecoveredHandles.PhoneNumbers.Add(new ContactPhoneNumber() { PhoneNumber = recMsgHandleConn.Id });

                          }
                          else if (EmailUtils.IsEmailAddress(recMsgHandleConn.Id))
                          {
                              conversationContactForRecoveredHandles.Emails.Add(recMsgHandleConn.Id);

                          }
                          else
                          {
                              conversationContactForRecoveredHandles.Names.Add(recMsgHandleConn.Id);
                          }


                          if (!buttonEnabled)
                          {
                              messagesButtonView.EnableButton();
                              buttonEnabled = true;
                          }
                      }
                          )
                          );

                }

                // Consecutive handles that share a conversation pass this point more than once;
                // the Contains check stops the same conversation from being added twice.
                regionsService.CurrentDispatcher.Invoke(new Action(() =>
                {
                    if (!model.ConversationContacts.Contains(conversationContactForRecoveredHandles))
                        model.ConversationContacts.Add(conversationContactForRecoveredHandles);
                }));
            }
            #endregion

            #endregion

            #region Deleted Messages recovery

            // Deleted messages are placed only after both live and recovered-handle conversations
            // exist, because they are matched to a conversation through each conversation's
            // RowIds.
            RecoverDeletedMessages(ref device, ref sender, chats, runRecoveryAlgorithm);



            #endregion


            // In the final UI pass, an empty list switches the button to its no-data state, then
            // the licence text and the scan report receive the counts.
            regionsService.CurrentDispatcher.Invoke(
                  new Action(
                  () =>
                  {
                      if (model.ConversationContacts.Count == 0)
                      {
                          messagesButtonView.DisableButtonNoData();
                      }


                      IMessagesListView messagesListView = ServiceLocator.Current.GetInstance<IMessagesListView>();


                      // r and dr are the displayed recovered and retrieved counts. In a mode that
                      // is neither Demo nor Production they stay 0, and the licence text
                      // visibility is left as it was.
                      int r = 0;
                      int dr = 0;

                      if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Demo))
                      {


                          // Demo caps the display at 20 retrieved and 5 recovered. Retrieved 35
                          // and recovered 8 give dr 20 and r 5, while retrieved 12 and recovered 3
                          // give dr 12 and r 3. These match the visibility limits used when the
                          // messages were placed.
                          if (retrieved < 20)
                          {
                              dr = retrieved;
                              

                              if (recovered >= 5)
                                  r = 5;
                              else
                                  r = recovered;

                          }
                          else
                          {
                              dr = 20;
                              
                              if (recovered >= 5)
                                  r = 5;
                              else
                                  r = recovered;

                              
                          }




                          // The licence text receives both the displayed and the real counts.
                          messagesListView.SetLicenseTextVariables(r, recovered, dr, retrieved);

                          messagesListView.SetLicenseText(false);

                          messagesListView.SetVisibilityLicenseText(true);

                      }
                      else if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Production))
                      {
                         

                          // Production displays the real counts and hides the licence text.
                          r = recovered;
                          dr = retrieved;

                          

                          messagesListView.SetVisibilityLicenseText(false);
                      }

                      #region Populate ScanRepoert viewModel
                      // The report entry keeps the real counts next to the displayed ones;
                      // OrderIndex 1 is this module's position value in the report.
                      var scanReportViewModel = ServiceLocator.Current.GetInstance<IScanReportDialogWindowViewModel>();
                      scanReportViewModel.ReportInfos.Add(new ReportInfo()
                          {
                              OrderIndex = 1,
                              ModuleName = "Messages",
                              RetrievedCount = retrieved,
                              DisplayedRetrievedCount = dr,
                              RecoveredCount = recovered,
                              DisplayedRecoveredCount = r
                          }
                              );
                      #endregion

                  }
                  )
                  );





            #endregion
        }

        /// <summary>
        /// Runs the recovery scans when asked, attaches each recovered message to a conversation,
        /// and finally sorts the conversations, all through the dispatcher.
        /// </summary>
        public void RecoverDeletedMessages(ref IDeviceInfo device, ref BackgroundWorker sender, List<MessageChat> chats, bool runRecoveryAlgorithm)
        {


            var model = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();

            #region Recover floor - delete record from message table in domain 3d0d7e5fb2ce288813306e4d4636395e047a3d28
            // The five scans run in a fixed order over the same file, with the message scan last.
            // The loop below walks the message results and uses the other four result lists to
            // resolve owners.
            if (runRecoveryAlgorithm)
            {
                recoveryMsgGuidAndRowIdConnection.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
                recoveryMsgChatGuidAndChatIdHandle.DoRecovery(ConnectionFileFullPath(ref device), ref sender);


                recoveryChatHandleJoin.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
                recoveryChatMessageJoin.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
                recovery.DoRecovery(ConnectionFileFullPath(ref device), ref sender);
            }

            // Numbers the conversations whose owner can't be resolved: the first unresolved
            // message gets "Unknown 1", the next "Unknown 2". It advances only when no handle id
            // is found.
            int unknownConversationContactCounter = 1;
            foreach (var recoveredMessage in recovery.RecoveredFiltered)
            {
                // Cancellation stops before the next message; messages already placed stay, and
                // the final sort still runs.
                if (sender.CancellationPending)
                    break;

                regionsService.CurrentDispatcher.Invoke(
                    new Action(
                    () =>
                    {

                        #region Find conversation contact for handle id and update red dot
                        // Matches by handle id against RowIds. These hold live handle rows,
                        // recovered handle rows, and the HandleId of conversations created earlier
                        // in this loop, so later messages with the same HandleId join that new
                        // conversation.
                        ConversationContact conver = model.ConversationContacts.Where(c => c.RowIds.Any(s => s == recoveredMessage.HandleId)).FirstOrDefault();
                        if (conver != null)
                        {
                            conver.ContainsDeletedMessage = true;

                            recoveredMessage.ConversationContact = conver;

                            // Production shows every recovered message, while Demo shows messages
                            // only while fewer than 5 have been placed. With 7 recovered, the
                            // first 5 are visible and inserted at the top, and the last 2 are
                            // appended hidden at the end. recovered counts each message either
                            // way.
                            if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Production) || recovered < 5)
                            {
                                recoveredMessage.IsVisible = true;
                                recoveredMessage.IsActivated = ResolveIfActivated();
                                conver.Messages.Insert(0, recoveredMessage);
                            }
                            else
                            {
                                conver.Messages.Add(recoveredMessage);
                            }

                            recovered++;
                            // return leaves only this delegate, so the loop moves on to the next
                            // recovered message without building a new conversation.
                            return;
                        }
                        #endregion

                        #region Find chat recovered chat info handle
                        // HandleId is kept as a string; it is turned into a number here so it can
                        // be compared with the recovered chat_handle_join rows.
                        long associatedHandleId = Convert.ToInt64(recoveredMessage.HandleId);

                        bool associatedHandleRecovered = false;
                        string handlePhoneNumber = string.Empty;

                        #region Chat handle join
                        // First route: recovered chat_handle_join rows naming this handle give a
                        // chat id, which is looked up among the recovered chat rows for its Id.
                        // There is no break, so when several rows match, the last match wins.
                        foreach (var item in recoveryChatHandleJoin.RecoveredFiltered)
                        {
                            long assChatId = item.ChatId;
                            if (associatedHandleId == item.HandleId)
                            {

                                foreach (var item2 in recoveryMsgChatGuidAndChatIdHandle.RecoveredFiltered)
                                {
                                    if (item2.RowId == assChatId)
                                    {
                                        handlePhoneNumber = item2.Id;
                                        associatedHandleRecovered = true;
                                    }
                                }




                            }
                        }
                        #endregion

                        #region Chat message join
                        // Second route, tried only when the first finds nothing: the message GUID
                        // leads to a recovered message row id, the row id to a recovered
                        // chat_message_join row, and its chat id to a recovered chat row. The
                        // first complete match stops all three loops.
                        if (!associatedHandleRecovered)
                        {
                            foreach (var item in recoveryMsgGuidAndRowIdConnection.RecoveredFiltered)
                            {
                                if (recoveredMessage.Guid.Equals(item.Guid))
                                {

                                    long recoveredMessageRowId = item.RowId;

                                    // A row id of 0 or less is skipped, so a GUID pair without a
                                    // usable row id never matches a join row.
                                    if (recoveredMessageRowId > 0)
                                    {
                                        foreach (var item2 in recoveryChatMessageJoin.RecoveredFiltered)
                                        {
                                            if (item2.MessageId == recoveredMessageRowId)
                                            {
                                                foreach (var item3 in recoveryMsgChatGuidAndChatIdHandle.RecoveredFiltered)
                                                {
                                                    if (item3.RowId == item2.ChatId)
                                                    {
                                                        handlePhoneNumber = item3.Id;
                                                        associatedHandleRecovered = true;
                                                        break;
                                                    }
                                                }

                                                if (associatedHandleRecovered)
                                                    break;

                                            }


                                        }

                                        if (associatedHandleRecovered)
                                            break;

                                    }





                                }
                            }
                        }
                        #endregion


                        #endregion

                        #region Create conversation contact for handle id
                        // When both routes find nothing, the conversation gets a placeholder name
                        // from the counter.
                        if (string.IsNullOrEmpty(handlePhoneNumber))
                            handlePhoneNumber = "Unknown " + unknownConversationContactCounter++;





                        // The new conversation carries the resolved chat Id, or the placeholder,
                        // as both its phone number and its PhoneNumberHandleId, with one empty
                        // email and one empty name. Its RowIds holds the message's HandleId so
                        // later messages can match it.
                        ConversationContact newConver = new ConversationContact();
                        newConver.Emails.Add("");
                        newConver.Names.Add("");
                        newConver.PhoneNumbers.Add(new ContactPhoneNumber() { PhoneNumber = handlePhoneNumber });
                        newConver.PhoneNumberHandleId = handlePhoneNumber;
                        newConver.RowIds.Add(recoveredMessage.HandleId);
                        recoveredMessage.ConversationContact = newConver;

                        if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Production) || recovered < 5)
                        {
                            recoveredMessage.IsVisible = true;
                            recoveredMessage.IsActivated = ResolveIfActivated();
                            newConver.Messages.Insert(0, recoveredMessage);
                        }
                        else
                        {

                            newConver.Messages.Add(recoveredMessage);
                        }

                        newConver.ContainsDeletedMessage = true;


                        // The first new conversation goes to the top and later ones go to index 1;
                        // either way, the sort below sets the final order.
                        if (recovered == 0 || model.ConversationContacts.Count == 0)
                        {
                            model.ConversationContacts.Insert(0, newConver);

                        }
                        else
                        {

                            model.ConversationContacts.Insert(1, newConver);

                        }
                        #endregion

                        recovered++;

                        if (!buttonEnabled)
                        {
                            messagesButtonView.EnableButton();
                            buttonEnabled = true;
                        }

                    }
                        )
                        );


            }
            #endregion

            #region sort Conversation contacts (recovered first and alphabetically)
            // The sort runs even when recovery was skipped or cancelled. Conversations go by count
            // of visible recovered messages, highest first, then by Name, Phone and Email. X with
            // 2 such messages comes before Ann and Bob with none, and Ann comes before Bob.
            regionsService.CurrentDispatcher.Invoke(
                new Action(
                () =>
                {

                    var conversationContacts = model.ConversationContacts.OrderByDescending(x => x.Messages.Count(m=>m.Recovered && m.IsVisible))
                        .ThenBy(x => x.Name).ThenBy(x => x.Phone).ThenBy(x => x.Email).ToList();
                    // Each item is moved into place within the existing collection instead of
                    // replacing it, so the model keeps the same collection instance.
                    for (int i = 0; i < conversationContacts.Count; i++)
                        model.ConversationContacts.Move(model.ConversationContacts.IndexOf(conversationContacts[i]), i);
                }
                    )
                    );
            #endregion
        }



        /// <summary>
        /// Reads one chat's live messages over the caller's open connection and adds them to the
        /// conversation, loading each message's attachment along the way.
        /// </summary>
        public void LoadConversationMessages(ConversationContact conversationContact, SQLiteConnection con, ref BackgroundWorker sender, ref IDeviceInfo device)
        {
            // Columns whose names clash with other tables are aliased and read by those aliases.
            // Dates are shifted by 978307200 seconds and then converted with 'unixepoch' and
            // 'localtime'. A stored 0 therefore reads as 2001-01-01 00:00:00 UTC shown in local
            // time, and a NULL date stays NULL.
            string stmtmsg =
"SELECT message.ROWID AS MSG_ROW_ID, message.guid, message.text, message.handle_id, message.subject, message.country AS MSG_COUNTRY, " +
"message.attributedBody, message.version, message.type, message.service AS MSG_SERVICE, message.account, message.account_guid, message.error, " +
"DATETIME(message.[date] + 978307200, 'unixepoch', 'localtime') AS DATETIME_MSGDATE, " +
"DATETIME(message.date_read + 978307200, 'unixepoch', 'localtime') AS DATETIME_READ, " +
"DATETIME(message.date_delivered + 978307200, 'unixepoch', 'localtime') AS DATETIME_DELIVERED, " +
"message.is_delivered, message.is_from_me, message.is_empty, message.is_read, message.is_system_message, message.is_sent " +
"from message inner join chat_message_join chatmessagejoin on message.ROWID = chatmessagejoin.message_id and chatmessagejoin.chat_id = @CHAT_ID";

            using (SQLiteCommand cmd = new SQLiteCommand(con))
            {
                cmd.CommandText = stmtmsg;
                cmd.Parameters.AddWithValue("@CHAT_ID", conversationContact.ChatId);
                cmd.Prepare();

                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Missing text columns become the hyphen placeholder; Recovered is false
                        // because these rows are live.
                        Message message = new Message()
                        {
                            Recovered = false,
                            Guid = rdr.GetStringOrHyphen("guid"),
                            Account = rdr.GetStringOrHyphen("account"),
                            Text = rdr.GetStringOrHyphen("text"),
                            Service = rdr.GetStringOrHyphen("MSG_SERVICE"),
                            Country = rdr.GetStringOrHyphen("MSG_COUNTRY"),
                            IsFromMe = rdr.GetBoolean("is_from_me"),
                            RowId = (long)rdr["MSG_ROW_ID"]
                        };


                        // Each date is left unset when NULL, shown as the hyphen placeholder when
                        // it equals either DateUtils reference instant, and formatted otherwise.
                        DateTime? utcDateTime = rdr.GetDateTimeOrNull("DATETIME_MSGDATE");

                        if (utcDateTime.HasValue)
                            message.Date =
                                (utcDateTime.Value.Equals(DateUtils.IOSDateTimeOffset) || utcDateTime.Value.Equals(DateUtils.UnixDateTimeOffset)) ?
                                    StringUtils.EmptyStringHyphen :
                                        DateUtils.DateTimeToString(utcDateTime.Value);

                        utcDateTime = rdr.GetDateTimeOrNull("DATETIME_DELIVERED");

                        if (utcDateTime.HasValue)
                            message.DateDelivered =
                                (utcDateTime.Value.Equals(DateUtils.IOSDateTimeOffset) || utcDateTime.Value.Equals(DateUtils.UnixDateTimeOffset)) ?
                                    StringUtils.EmptyStringHyphen
                                        : DateUtils.DateTimeToString(utcDateTime.Value);

                        utcDateTime = rdr.GetDateTimeOrNull("DATETIME_READ");

                        if (utcDateTime.HasValue)
                            message.DateRead =
                                (utcDateTime.Value.Equals(DateUtils.IOSDateTimeOffset) || utcDateTime.Value.Equals(DateUtils.UnixDateTimeOffset)) ?
                                    StringUtils.EmptyStringHyphen
                                        : DateUtils.DateTimeToString(utcDateTime.Value);


                        message.ConversationContact = conversationContact;


                        // The attachment lookup runs a second query while this reader is still
                        // open. Any exception from it leaves the message without an attachment,
                        // and loading continues.
                        try
                        {
                            message.MessageAttachment = LoadMessageAttachment(message, con, ref sender, ref device);
                        }
                        catch (Exception)
                        {
                        }
                        

                        regionsService.CurrentDispatcher.Invoke(
                            new Action(
                            () =>
                            {
                                // Production shows every message, while Demo shows only the first
                                // 20 loaded across all chats, because retrieved is not reset per
                                // chat. Visible messages are inserted at index 0, so they end up
                                // in reverse read order, ahead of the hidden ones appended at the
                                // end.
                                if (deviceLicenseManagementService.CurrentDeviceDisplayMode.Equals(DeviceDisplayMode.Production) || retrieved < 20)
                                {
                                    message.IsVisible = true;
                                    message.IsActivated = ResolveIfActivated();
                                    conversationContact.Messages.Insert(0, message);
                                }
                                else
                                {

                                    conversationContact.Messages.Add(message);
                                }
                                retrieved++;

                            }
                                )
                                );

                    }
                }


            }

        }


        /// <summary>
        /// Finds a message's attachment row and maps its backup-relative path to hashed file names
        /// under the backup folder, choosing an original file and a thumbnail.
        /// </summary>
        public MessageAttachment LoadMessageAttachment(Message message, SQLiteConnection con, ref BackgroundWorker sender, ref IDeviceInfo device)
        {
            MessageAttachment deviceMessageAttachment = null;

            // Joins attachment to message_attachment_join for this message; created_date is
            // converted the same way as the message dates.
            string stmtattach = "SELECT a.guid, DATETIME(a.created_date + 978307200, 'unixepoch', 'localtime') AS DATETIME_CREATED , a.filename from attachment a inner join message_attachment_join j on a.ROWID = j.attachment_id and j.message_id = @MESSAGE_ID";
            string filenameWithoutExtension;
            using (SQLiteCommand cmd = new SQLiteCommand(con))
            {
                cmd.CommandText = stmtattach;
                cmd.Prepare();
                cmd.Parameters.AddWithValue("@MESSAGE_ID", message.RowId);
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    // When a message has several attachment rows, each row replaces the previous
                    // result, so the last row wins. A row with neither file present returns null
                    // at once, and later rows aren't read.
                    while (rdr.Read())
                    {
                        deviceMessageAttachment = new MessageAttachment()
                        {
                            Filename = rdr.GetStringOrEmpty("filename")
                        };
                        // Holds the text after the last '.', for example "jpeg" for
                        // ".../IMG_1.jpeg". With no dot, LastIndexOf gives -1 and the whole name
                        // is kept.
                        deviceMessageAttachment.Transfername = deviceMessageAttachment.Filename.Substring(deviceMessageAttachment.Filename.LastIndexOf('.') + 1);

                        // The stored path is made relative by dropping a leading "~" and then a
                        // leading "/". For example, "~/Library/SMS/Attachments/ab/IMG_1.jpeg"
                        // becomes "Library/SMS/Attachments/ab/IMG_1.jpeg".
                        string hashFilename = deviceMessageAttachment.Filename;
                        if (hashFilename.StartsWith("~"))
                        {
                            hashFilename = hashFilename.Substring(1);
                        }
                        if (hashFilename.StartsWith("/"))
                        {
                            hashFilename = hashFilename.Substring(1);
                        }
                        // For a name without a dot, LastIndexOf returns -1 and this Substring
                        // throws; the exception reaches the caller's catch.
                        filenameWithoutExtension = hashFilename.Substring(0, hashFilename.LastIndexOf('.'));
                        string filenameToLook = filenameWithoutExtension + "-preview_v2-r@2x~iphone" + ".png";
                        // Backup files are named by the SHA-1 hash of "MediaDomain-" plus the
                        // relative path, and the preview name is hashed the same way. The "-r"
                        // preview name is tried first, then "-l".
                        string hash = SHA1Util.SHA1HashStringForUTF8String("MediaDomain-" + filenameToLook);
                        string backupLocationFilenamePath = Path.Combine(device.BackupLocation, hash);
                        FileInfo fi = new FileInfo(backupLocationFilenamePath);
                        if (fi.Exists)
                        {
                            deviceMessageAttachment.BackupThumbnailFilenamePath = backupLocationFilenamePath;
                        }
                        else
                        {

                            filenameToLook = filenameWithoutExtension + "-preview_v2-l@2x~iphone" + ".png";
                            hash = SHA1Util.SHA1HashStringForUTF8String("MediaDomain-" + filenameToLook);
                            backupLocationFilenamePath = Path.Combine(device.BackupLocation, hash);
                            fi = new FileInfo(backupLocationFilenamePath);
                            if (fi.Exists)
                            {
                                deviceMessageAttachment.BackupThumbnailFilenamePath = backupLocationFilenamePath;
                            }
                        }


                        // The original file's name is hashed from the full relative path,
                        // extension included.
                        string hashFilenameOriginal = SHA1Util.SHA1HashStringForUTF8String("MediaDomain-" + hashFilename);
                        deviceMessageAttachment.BackupFilenamePath = Path.Combine(device.BackupLocation, hashFilenameOriginal);


                        // If neither the original nor the thumbnail exists, the method returns
                        // null. A missing original borrows the thumbnail path, and a missing
                        // thumbnail borrows the original path, so both paths are set whenever a
                        // row yields an attachment.
                        if (string.IsNullOrEmpty(deviceMessageAttachment.BackupFilenamePath)
                            || !(new FileInfo(deviceMessageAttachment.BackupFilenamePath).Exists))
                        {
                            if (string.IsNullOrEmpty(deviceMessageAttachment.BackupThumbnailFilenamePath)
                                || !(new FileInfo(deviceMessageAttachment.BackupThumbnailFilenamePath).Exists))
                            {
                                return null;
                            }

                            //take thumbnail as attachment if no original file is found
                            deviceMessageAttachment.BackupFilenamePath = deviceMessageAttachment.BackupThumbnailFilenamePath;
                        }
                        else if (string.IsNullOrEmpty(deviceMessageAttachment.BackupThumbnailFilenamePath)
                                || !(new FileInfo(deviceMessageAttachment.BackupThumbnailFilenamePath).Exists))
                        {
                            if (!string.IsNullOrEmpty(deviceMessageAttachment.BackupFilenamePath)
                            && new FileInfo(deviceMessageAttachment.BackupFilenamePath).Exists)
                            {
                                //take attachment as thumbnail if no thumbnail is found
                                deviceMessageAttachment.BackupThumbnailFilenamePath = deviceMessageAttachment.BackupFilenamePath;
                            }
                        }



                        #region Created date
                        // Created follows the same NULL, reference-instant and formatting rules as
                        // the message dates.
                        DateTime? crDate = rdr.GetDateTimeOrNull("DATETIME_CREATED");
                        if (crDate.HasValue)
                            deviceMessageAttachment.Created =
                                (crDate.Value.Equals(DateUtils.IOSDateTimeOffset) || crDate.Value.Equals(DateUtils.UnixDateTimeOffset)) ?
                                    StringUtils.EmptyStringHyphen : DateUtils.DateTimeToString(crDate.Value);
                        #endregion
                    }
                }
            }


            // A null result here means the message had no attachment rows.
            return deviceMessageAttachment;
        }
        #endregion
    }
}
