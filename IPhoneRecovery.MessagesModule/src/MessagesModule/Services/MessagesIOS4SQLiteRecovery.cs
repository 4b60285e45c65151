/*
 * Recovers iOS 4 text messages from sms.db and keeps only those that are no longer in the live
 * message table. DoRecovery narrows the MESSAGE signature to patterns tagged iOS4 and runs the
 * base recovery. FillModel fills each Message from the mapped columns and keeps the raw date in
 * OriginalDate. DoRecovery then opens the same file as a SQLite database and looks up each
 * recovered message by its text, adding the date too when the date is positive. A message that has
 * no matching row is added to RecoveredFiltered.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.Messages;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.MessagesModule.Services
{
    public class MessagesIOS4SQLiteRecovery : AbstractSQLiteRecovery<Message>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            SQLiteSignature sqLiteSignature = SqLiteTableSignatures.Find("HomeDomain", "sms.db", "MESSAGE");

            TablePatterns = sqLiteSignature.TablePatterns.Where(p => p.SupportedVersions.Any(s => s.Value.Equals("iOS4"))).ToList();
            
            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            using (var connection = new SQLiteConnection( ConnectionStringForSQLiteConnection( sqliteDatabaseFileFullPath )))
            {
                connection.Open();

                foreach (Message message in Recovered)
                {
                    // Messages with no text, or whose OriginalDate is still double.MinValue, are
                    // never looked up and never kept.
                    if (!String.IsNullOrEmpty(message.Text) && !(message.OriginalDate.Equals(double.MinValue)))
                    {

                        using (var command = new SQLiteCommand(connection))
                        {
                            string query = String.Empty;
                            // A raw date of 0 or less is matched by text alone, so such a message
                            // is dropped if any live row has the same text.
                            if (message.OriginalDate <= 0)
                            {
                                query = "SELECT text, date FROM message where text=@TEXT";
                                command.Parameters.AddWithValue("@TEXT", message.Text);
                            }
                            else
                            {
                                query = "SELECT text, date FROM message where text=@TEXT and date=@DATE";
                                command.Parameters.AddWithValue("@TEXT", message.Text);
                                command.Parameters.AddWithValue("@DATE", message.OriginalDate);
                            }

                            command.CommandText = query;

                            command.Prepare();
                            using (var r = command.ExecuteReader())
                            {
                                // No live row means the carved message is absent from the current
                                // table, so it is kept.
                                if (!r.Read())
                                {
                                    RecoveredFiltered.Add(message);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies only the first mapping whose column equals columnIndex; the break skips any
        /// later mapping for that column.
        /// </summary>
        public override void FillModel(long columnIndex, object value, ref Message message, SQLiteSignature.TablePattern tablePattern)
        {
            foreach (var attributesMapping in tablePattern.AttributesMappings)
            {
                if (attributesMapping.Column == columnIndex)
                {
                    if (attributesMapping.Name.Equals("text")) message.Text = value.ToString();
                    if (attributesMapping.Name.Equals("address")) message.Address = value.ToString();
                    if (attributesMapping.Name.Equals("flags"))
                    {
                        message.Flags = (int) value;
                        // Flags 3, 33 and 35 mark the message as sent from the phone. Any other
                        // value leaves IsFromMe as it was.
                        if (message.Flags.Equals(3) || message.Flags.Equals(33) || message.Flags.Equals(35))
                            message.IsFromMe = true;
                    }
                    if (attributesMapping.Name.Equals("date"))
                    {
                        DateTime? iosDate = null;
                        if (value is int)
                        {
                            iosDate = DateUtils.ConvertFromUnixTimestampToDateTime((int) value);
                        }
                        else if (value is double)
                        {
                            iosDate = DateUtils.ConvertFromUnixTimestampToDateTime((double)value);
                        }
                        // A value that is neither int nor double, or one that converts to a time
                        // later than now, gets the blank-space marker instead of a formatted date.
                        if (iosDate != null && iosDate.Value < DateTime.Now)
                        {
                            message.Date = DateUtils.DateTimeToString(iosDate.Value);
                        }
                        else
                        {
                            message.Date = StringUtils.EmptyStringBlankSpace;
                        }
                        // The unconverted value is kept so that DoRecovery can compare it exactly
                        // with the live table's date column.
                        message.OriginalDate = Convert.ToDouble(value);
                    }
                    break;
                }
            }
        }
    }
}
