/*
 * Recovers chat rows from the messages database with the CHAT signature patterns, then keeps only
 * candidates that are absent from the database's current chat table. Each complete candidate is
 * looked up by guid, account_id and chat_identifier over one shared connection. FillModel copies
 * the mapped text columns into the model.
 */
using System.ComponentModel;
using System.Data.SQLite;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.Messages;

namespace IPhoneRecovery.MessagesModule.Services
{
    public class MessageChatSQLiteRecovery : AbstractSQLiteRecovery<MessageChat>
    {
        /// <summary>
        /// Recovers MessageChat
        /// </summary>
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            SQLiteSignature sqliteSignature = SqLiteTableSignatures.Find("HomeDomain", "sms.db", "CHAT");
            TablePatterns = sqliteSignature.TablePatterns;

            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            using (var sqLiteConnection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                sqLiteConnection.Open();

                foreach (var messageChat in Recovered)
                {
                    // Only candidates with a non-zero RowId and a non-empty guid, account id and
                    // chat identifier are checked; incomplete ones are dropped rather than kept.
                    if (messageChat.RowId != 0 && !string.IsNullOrEmpty(messageChat.Guid) && !string.IsNullOrEmpty(messageChat.AccountId) && !string.IsNullOrEmpty(messageChat.ChatIdentifier))
                    {
                        using (var sqLiteCommand = new SQLiteCommand(sqLiteConnection))
                        {

                            // The recovered strings are passed as parameters, so quotes or other
                            // characters in them cannot change the query text.
                            sqLiteCommand.Parameters.AddWithValue("@GUID", messageChat.Guid);
                            sqLiteCommand.Parameters.AddWithValue("@ACCOUNT_ID", messageChat.AccountId);
                            sqLiteCommand.Parameters.AddWithValue("@CHAT_IDENTIFIER", messageChat.ChatIdentifier);
                            sqLiteCommand.CommandText = "SELECT ROWID, guid FROM chat where guid=@GUID and account_id=@ACCOUNT_ID and chat_identifier=@CHAT_IDENTIFIER";
                            sqLiteCommand.Prepare();

                            // A candidate goes to RecoveredFiltered only when no existing chat row
                            // has the same three values.
                            using (SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader())
                                if (!sqLiteDataReader.Read())
                                    RecoveredFiltered.Add(messageChat);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the value as text on the property mapped to this column, for the first matching
        /// mapping. Names other than guid, account_id, chat_identifier, service_name and
        /// account_login are ignored here, including any RowId mapping.
        /// </summary>
        public override void FillModel(long columnIndex, object value, ref MessageChat handle, SQLiteSignature.TablePattern tablePattern)
        {
            foreach (SQLiteSignature.AttributesMapping attributeMapping in tablePattern.AttributesMappings)
            {
                if (attributeMapping.Column == columnIndex)
                {
                    if (attributeMapping.Name.Equals("guid"))
                    {
                        handle.Guid = value.ToString();
                    }
                    else if (attributeMapping.Name.Equals("account_id"))
                    {
                        handle.AccountId = value.ToString();
                    }
                    else if (attributeMapping.Name.Equals("chat_identifier"))
                    {
                        handle.ChatIdentifier = value.ToString();
                    }
                    else if (attributeMapping.Name.Equals("service_name"))
                    {
                        handle.ServiceName = value.ToString();
                    }
                    else if (attributeMapping.Name.Equals("account_login"))
                    {
                        handle.AccountLogin = value.ToString();
                    }
                    break;
                }
            }
        }
    }
}
