/*
 * Checks the Messages and WhatsApp carvers on sms.db and ChatStorage.sqlite files written with
 * secure delete off. Expected dates are formatted by SQLite itself through Scalar, so they follow
 * the local time zone of the machine running the tests, and the carvers' Date text must match
 * them. The iOS 7 test deletes a message together with its chat, handle and both join rows, then
 * expects each carver to find its own part of that chain. The iOS 4 and WhatsApp tests delete a
 * single message.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using IPhoneRecovery.ContactsModule.Services;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.MessagesModule.Services;
using IPhoneRecovery.Models;
using IPhoneRecovery.WhatsAppModule.Services;
using Xunit;

namespace IPhoneRecovery.Tests.Modules.MessagesWhatsApp
{
    /// <summary>
    /// Each test builds a backup folder holding sms.db or ChatStorage.sqlite under its backup name,
    /// reaches it through the module service's own path (its constructor builds images, so it is
    /// not run) and runs the module's carvers on rows the test deleted.
    /// </summary>
    public class MessagesWhatsAppRecoveryTests : BackupFolderTests
    {
        /// <summary>
        /// Opens a separate connection and returns the single result as text; it is used only to
        /// let SQLite format the expected dates.
        /// </summary>
        private static string Scalar(string path, string sql)
        {
            using (var connection = new SQLiteConnection("data source=" + path))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                {
                    return command.ExecuteScalar().ToString();
                }
            }
        }

        /// <summary>
        /// Pads a table with INTEGER DEFAULT 0 columns named by their position. Columns("is_", 18,
        /// 20) adds is_18, is_19 and is_20, so is_from_me lands at column 21; in ZWAMESSAGE,
        /// ZISFROMME lands at 12 and ZMESSAGEDATE at 25.
        /// </summary>
        private static string Columns(string prefix, int from, int to)
        {
            return string.Concat(Enumerable.Range(from, to - from + 1).Select(i => ", " + prefix + i + " INTEGER DEFAULT 0"));
        }

        [Fact]
        public void IOS7SmsDbCarversBringBackDeletedMessageHandleAndTheJoinsToItsChat()
        {
            const string goneGuid = "5F0C8E3A-9B1D-4C2E-8F7A-6D5B4C3A2B1C";
            values["@goneGuid"] = goneGuid;
            // Chat 6 is a group chat and stays, and chat 7 with handle 5 serves the live message
            // 20. Message 21, its handle 6, chat 8 and both join rows are all deleted, so every
            // carver below has one deleted row to find.
            string path = Database("HomeDomain-Library/SMS/sms.db",
                "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, text TEXT, replace INTEGER DEFAULT 0, service_center TEXT, handle_id INTEGER DEFAULT 0, " +
                "subject TEXT, country TEXT, attributedBody BLOB, version INTEGER DEFAULT 0, type INTEGER DEFAULT 0, service TEXT, account TEXT, account_guid TEXT, error INTEGER DEFAULT 0, " +
                "date INTEGER, date_read INTEGER, date_delivered INTEGER" + Columns("is_", 18, 20) + ", is_from_me INTEGER DEFAULT 0" + Columns("is_", 22, 34) + ", cache_roomnames TEXT, was_data_detected INTEGER DEFAULT 0, was_deduplicated INTEGER DEFAULT 0)",
                "CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, id TEXT NOT NULL, country TEXT, service TEXT NOT NULL, uncanonicalized_id TEXT, UNIQUE (id, service))",
                "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT UNIQUE NOT NULL, style INTEGER, state INTEGER, account_id TEXT, properties BLOB, chat_identifier TEXT, " +
                "service_name TEXT, room_name TEXT, account_login TEXT, is_archived INTEGER DEFAULT 0, last_addressed_handle TEXT)",
                "CREATE TABLE chat_handle_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, handle_id INTEGER REFERENCES handle (ROWID) ON DELETE CASCADE, UNIQUE(chat_id, handle_id))",
                "CREATE TABLE chat_message_join (chat_id INTEGER REFERENCES chat (ROWID) ON DELETE CASCADE, message_id INTEGER REFERENCES message (ROWID) ON DELETE CASCADE, PRIMARY KEY (chat_id, message_id))",
                "INSERT INTO handle (ROWID, id, country, service) VALUES (5, '+15555550101', 'us', 'iMessage'), (6, '+15555550202', 'us', 'iMessage')",
                "INSERT INTO chat (ROWID, guid, style, state, account_id, chat_identifier, service_name) VALUES (6, 'iMessage;+;chat912345678901234567890', 43, 3, 'A-1', 'chat912345678901234567890', 'iMessage'), " +
                "(7, 'iMessage;-;+15555550101', 45, 3, 'A-1', '+15555550101', 'iMessage'), " +
                "(8, 'iMessage;-;+15555550202', 45, 3, 'A-1', '+15555550202', 'iMessage')",
                "INSERT INTO chat_handle_join VALUES (7, 5), (8, 6)",
                "INSERT INTO message (ROWID, guid, text, handle_id, service, account, date, is_from_me) VALUES (20, 'AAAAAAAA-1111-2222-3333-444444444444', 'still here', 5, 'iMessage', 'e:me', 400000000, 1), " +
                "(21, @goneGuid, 'deleted words, see you at seven tomorrow', 6, 'iMessage', 'e:me', 400000500, 0)",
                "INSERT INTO chat_message_join VALUES (7, 20), (8, 21)",
                "DELETE FROM message WHERE ROWID = 21", "DELETE FROM chat_message_join WHERE message_id = 21",
                "DELETE FROM chat_handle_join WHERE chat_id = 8", "DELETE FROM chat WHERE ROWID = 8", "DELETE FROM handle WHERE ROWID = 6");

            var service = Service<MessagesService>();
            var device = Device();
            // ConnectionString must name the same SHA1 file name that Database wrote.
            Assert.Equal("data source=" + path, service.ConnectionString(ref device));

            var messages = new MessagesSQLiteRecovery();
            messages.DoRecovery(path, ref worker);
            var gone = Assert.Single(messages.RecoveredFiltered);
            // HandleId comes back as the text "6", and is_from_me 0 comes back as false.
            Assert.Equal(("deleted words, see you at seven tomorrow", "6", goneGuid, false), (gone.Text, gone.HandleId, gone.Guid, gone.IsFromMe));
            // The same text the live query shows: 2001-based seconds in local time.
            Assert.Equal(Scalar(path, "SELECT DATETIME(400000500 + 978307200, 'unixepoch', 'localtime')"), gone.Date);

            // Handle rows only: nothing read out of the deleted message's guid and text.
            var handles = new MessageHandlesSQLiteRecovery();
            handles.DoRecovery(path, ref worker);
            var handle = Assert.Single(handles.RecoveredFiltered);
            // Handle 5 is live, so the one result is the deleted handle 6 with its number.
            Assert.Equal((6L, "+15555550202"), (handle.RowId, handle.Id));

            // The join chain MessagesIOS78DBProcessor follows to name the deleted message's partner.
            var chatHandleJoins = new MessageChatHandleJoinSQLiteRecovery();
            chatHandleJoins.DoRecovery(path, ref worker);
            Assert.Contains(chatHandleJoins.RecoveredFiltered, j => j.ChatId == 8 && j.HandleId == 6);
            var chats = new MessageChatGuidAndChatIdHandleConnectionSQLiteRecovery();
            chats.DoRecovery(path, ref worker);
            // The chat carver pairs the deleted chat 8 with the handle number +15555550202.
            Assert.Contains(chats.RecoveredFiltered, c => c.RowId == 8 && c.Id == "+15555550202");
            // Chat rows only (no sqlite_sequence name, no message guid), the 36-character guid included.
            Assert.Equal(new[] { "iMessage;+;chat912345678901234567890", "iMessage;-;+15555550101", "iMessage;-;+15555550202" }, chats.RecoveredFiltered.Select(c => c.Guid).OrderBy(g => g, StringComparer.Ordinal));
            var guidRowIds = new MessageGuidAndRowIdConnectionSQLiteRecovery();
            guidRowIds.DoRecovery(path, ref worker);
            // Message 21's guid, bound as @goneGuid, is tied back to its row id 21.
            Assert.Contains(guidRowIds.RecoveredFiltered, g => g.Guid == goneGuid && g.RowId == 21);
            var chatMessageJoins = new MessageChatMessageJoinSQLiteRecovery();
            chatMessageJoins.DoRecovery(path, ref worker);
            // The last link joins the deleted chat 8 to the deleted message 21.
            Assert.Contains(chatMessageJoins.RecoveredFiltered, j => j.ChatId == 8 && j.MessageId == 21);
        }

        [Fact]
        public void IOS4SmsDbCarverBringsBackDeletedMessageWithItsUnixDate()
        {
            // In the iOS 4 layout there is no handle table: the address sits in the message row
            // and the date is plain Unix seconds.
            string path = Database("HomeDomain-Library/SMS/sms.db",
                "CREATE TABLE group_member (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, group_id INTEGER, address TEXT, country TEXT)",
                "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, text TEXT, flags INTEGER, replace INTEGER, svc_center TEXT, group_id INTEGER, " +
                "association_id INTEGER, height INTEGER, UIFlags INTEGER, version INTEGER, subject TEXT, country TEXT, headers BLOB, recipients BLOB, read INTEGER)",
                "INSERT INTO group_member (group_id, address, country) VALUES (2, '+15555550101', 'us')",
                "INSERT INTO message (address, date, text, flags, group_id, country, read) VALUES ('+15555550101', 1300000000, 'kept', 2, 2, 'us', 1), " +
                "('+15555550101', 1300000900, 'sent then deleted', 3, 2, 'us', 1)",
                "DELETE FROM message WHERE text = 'sent then deleted'");

            var recovery = new MessagesIOS4SQLiteRecovery();
            recovery.DoRecovery(path, ref worker);

            var gone = Assert.Single(recovery.RecoveredFiltered);
            // Flags 3 on the deleted row comes back as IsFromMe true; the kept row has flags 2.
            Assert.Equal(("sent then deleted", "+15555550101", true), (gone.Text, gone.Address, gone.IsFromMe));
            // No 2001 offset is added here, unlike the iOS 7 and WhatsApp dates.
            Assert.Equal(Scalar(path, "SELECT DATETIME(1300000900, 'unixepoch', 'localtime')"), gone.Date);
        }

        [Fact]
        public void WhatsAppCarverKeepsDeletedMessageOfTheSharedContainerDatabase()
        {
            const string jid = "447700900123@s.whatsapp.net";
            values["@jid"] = jid;
            // Only the app group's copy exists: the service falls back to it.
            string path = Database("AppDomainGroup-group.net.whatsapp.WhatsApp.shared-ChatStorage.sqlite",
                "CREATE TABLE ZWAMESSAGE (Z_PK INTEGER PRIMARY KEY" + Columns("Z", 1, 11) + ", ZISFROMME INTEGER" + Columns("Z", 13, 24) +
                ", ZMESSAGEDATE TIMESTAMP, ZSENTDATE TIMESTAMP, ZFROMJID VARCHAR, ZMEDIASECTIONID VARCHAR, ZPHASH VARCHAR, ZPUSHNAME VARCHAR, ZSTANZAID VARCHAR, ZTEXT VARCHAR, ZTOJID VARCHAR)",
                "INSERT INTO ZWAMESSAGE (ZISFROMME, ZMESSAGEDATE, ZFROMJID, ZPUSHNAME, ZSTANZAID, ZTEXT) VALUES (0, 400000000, @jid, 'Ann', 'S1', 'hello')",
                "INSERT INTO ZWAMESSAGE (ZISFROMME, ZMESSAGEDATE, ZSTANZAID, ZTEXT, ZTOJID) VALUES (1, 400000100, 'S2', 'gone now', @jid)",
                "DELETE FROM ZWAMESSAGE WHERE ZSTANZAID = 'S2'");

            var service = Service<WhatsAppService>();
            var device = Device();
            // ConnectionFileFullPath returns the bare file path, not a connection string.
            Assert.Equal(path, service.ConnectionFileFullPath(ref device));

            var recovery = new WhatsAppMessagesSQLiteRecovery();
            recovery.DoRecovery(path, ref worker);

            var gone = Assert.Single(recovery.RecoveredFiltered);
            // The deleted row had no ZFROMJID, so ZFromJid is null while ZToJid holds the jid, and
            // ZISFROMME 1 becomes true.
            Assert.Equal(("gone now", jid, null, "S2", true), (gone.ZText, gone.ZToJid, gone.ZFromJid, gone.ZStandZAid, gone.IsFromMe));
            // ZMESSAGEDATE 400000100 is read as 2001-based seconds, like the iOS 7 message date.
            Assert.Equal(Scalar(path, "SELECT DATETIME(400000100 + 978307200, 'unixepoch', 'localtime')"), gone.Date);
        }
    }
}
