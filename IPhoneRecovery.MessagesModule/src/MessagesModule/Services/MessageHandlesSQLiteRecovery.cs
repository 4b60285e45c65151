/*
 * Adapts the generic SQLite record recovery to the Messages handle table. DoRecovery loads the
 * handle table's column patterns, runs the base scan, then opens the database and looks up each
 * recovered handle by id and service. FillModel is the per-column callback that copies one decoded
 * value into the handle being rebuilt, so the base scan and this lookup share the Recovered list.
 */
using System.ComponentModel;
using System.Data.SQLite;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.Messages;

namespace IPhoneRecovery.MessagesModule.Services
{
    /// <summary>
    /// Rebuilds handle rows (the phone number or e-mail address of a chat partner) from raw
    /// database bytes and keeps only those with no matching row in the live handle table.
    /// </summary>
    public class MessageHandlesSQLiteRecovery : AbstractSQLiteRecovery<MessageHandle>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            SQLiteSignature sqliteSignature = SqLiteTableSignatures.Find("HomeDomain", "sms.db", "HANDLE");
            // TablePatterns must be set before the base scan, which uses them to recognize handle
            // records.
            TablePatterns = sqliteSignature.TablePatterns;

            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            using (var sqLiteConnection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                sqLiteConnection.Open();

                foreach (var messageHandle in Recovered)
                {
                    // Handles with no id are skipped and never reach RecoveredFiltered.
                    if (!string.IsNullOrEmpty(messageHandle.Id))
                    {
                        using (var sqLiteCommand = new SQLiteCommand(sqLiteConnection))
                        {
                            sqLiteCommand.Parameters.AddWithValue("@ID", messageHandle.Id);
                            sqLiteCommand.Parameters.AddWithValue("@SERVICE", messageHandle.Service);
                            // Parameters keep recovered text, which may contain quotes, out of the
                            // SQL string.
                            sqLiteCommand.CommandText = "SELECT ROWID FROM handle where id=@ID and service=@SERVICE";
                            sqLiteCommand.Prepare();

                            using (SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader())
                                if (!sqLiteDataReader.Read())
                                    RecoveredFiltered.Add(messageHandle);
                        }
                    }
                }
            }
        }

        public override void FillModel(long columnIndex, object value, ref MessageHandle handle, SQLiteSignature.TablePattern tablePattern)
        {
            foreach (SQLiteSignature.AttributesMapping attributeMapping in tablePattern.AttributesMappings)
            {
                // Only the first mapping for this column is used; the break ends the search
                // whether or not its name is one of the three handled below.
                if (attributeMapping.Column == columnIndex)
                {
                    if (attributeMapping.Name.Equals("id"))
                    {
                        handle.Id = value.ToString();
                    }
                    else if (attributeMapping.Name.Equals("country"))
                    {
                        handle.Country = value.ToString();
                    }
                    else if (attributeMapping.Name.Equals("service"))
                    {
                        handle.Service = value.ToString();
                    }
                    break;
                }
            }
        }
    }
}
