/*
 * Recovers iOS 5 and iOS 6 text messages from sms.db and keeps only those that are no longer in
 * the live message table. DoRecovery narrows the MESSAGE signature to patterns tagged iOS5 or iOS6
 * and runs the base recovery. FillModel fills each Message from the mapped columns, including read
 * and delivery times, and keeps every raw time value. DoRecovery then opens the same file as a
 * SQLite database and looks up each recovered message by its text, adding the date too when the
 * date is positive. A message that has no matching row is added to RecoveredFiltered.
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
    public class MessagesIOS56SQLiteRecovery : AbstractSQLiteRecovery<Message>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            SQLiteSignature sqLiteSignature = SqLiteTableSignatures.Find("HomeDomain", "sms.db", "MESSAGE");

            // A pattern qualifies if any of its supported versions is iOS5 or iOS6.
            TablePatterns = sqLiteSignature.TablePatterns.Where(p => p.SupportedVersions.Any(s => s.Value.Equals("iOS5") || s.Value.Equals("iOS6"))).ToList();

            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            using (var connection = new SQLiteConnection( ConnectionStringForSQLiteConnection( sqliteDatabaseFileFullPath )))
            {
                connection.Open();

                foreach (Message message in Recovered)
                {
                    // Messages with no text, or whose OriginalDate is still double.MinValue, are
                    // skipped and never kept.
                    if (!String.IsNullOrEmpty(message.Text) && !(message.OriginalDate.Equals(double.MinValue)))
                    {

                        using (var command = new SQLiteCommand(connection))
                        {
                            string query = String.Empty;
                            // A raw date of 0 or less is matched by text alone, so any live row
                            // with the same text drops the message; a positive date must match
                            // exactly as well.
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
                                // The message is kept only when the live table returns no row for
                                // it.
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
        /// Applies only the first mapping for columnIndex. Each date field below stores both a
        /// display string and its raw value.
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
                        // Flags 3, 33 and 35 mark the message as sent from the phone.
                        if (message.Flags.Equals(3) || message.Flags.Equals(33) || message.Flags.Equals(35))
                            message.IsFromMe = true;
                    }
                    if (attributesMapping.Name.Equals("date"))
                    {
                        DateTime? iosDate = null;
                        if (value is int)
                        {
                            iosDate = DateUtils.ConvertFromUnixTimestampToDateTime((int)value);
                        }
                        else if (value is double)
                        {
                            iosDate = DateUtils.ConvertFromUnixTimestampToDateTime((double)value);
                        }
                        // A value that is neither int nor double, or one later than now, gets the
                        // blank-space marker.
                        if (iosDate != null && iosDate.Value < DateTime.Now)
                        {
                            message.Date = DateUtils.DateTimeToString(iosDate.Value);
                        }
                        else
                        {
                            message.Date = StringUtils.EmptyStringBlankSpace;
                        }
                        // The raw value is kept for the exact date comparison in DoRecovery.
                        message.OriginalDate = Convert.ToDouble(value);
                    }
                    if (attributesMapping.Name.Equals("date_read"))
                    {
                        // Unlike date, the read time is converted with DoubleToIOSDateTime rather
                        // than the Unix timestamp conversion.
                        DateTime? iosDateRead = null;
                        if (value is int)
                        {
                            iosDateRead = DateUtils.DoubleToIOSDateTime((int)value);
                        }
                        else if (value is double)
                        {
                            iosDateRead = DateUtils.DoubleToIOSDateTime((double)value);
                        }

                        var iosDateTimeOffset = DateUtils.IOSDateTimeOffset;
                        // This check comes first. A value that converts to exactly
                        // DateUtils.IOSDateTimeOffset gets an empty string, kept apart from the
                        // blank-space marker used for unconvertible or future values, and is not
                        // formatted as a real date.
                        if (iosDateRead != null && (iosDateTimeOffset == iosDateRead.Value))
                        {
                            message.DateRead = "";
                        }
                        else if (iosDateRead != null && iosDateRead.Value < DateTime.Now)
                        {
                            message.DateRead = DateUtils.DateTimeToString(iosDateRead.Value);
                        }
                        else
                        {
                            message.DateRead = StringUtils.EmptyStringBlankSpace;
                        }
                        message.OriginalDateRead = Convert.ToDouble(value);
                    }
                    if (attributesMapping.Name.Equals("date_delivered"))
                    {
                        // The delivery time follows the same rules as the read time: converted
                        // with DoubleToIOSDateTime, an empty string at exactly the offset,
                        // otherwise the blank-space marker for unconvertible or future values, and
                        // the raw value always kept.
                        DateTime? iosDateDelivered = null;
                        if (value is int)
                        {
                            iosDateDelivered = DateUtils.DoubleToIOSDateTime((int)value);
                        }
                        else if (value is double)
                        {
                            iosDateDelivered = DateUtils.DoubleToIOSDateTime((double)value);
                        }

                        var iosDateTimeOffset = DateUtils.IOSDateTimeOffset;
                        if (iosDateDelivered != null && (iosDateTimeOffset == iosDateDelivered.Value))
                        {
                            message.DateDelivered = "";
                        }
                        else if (iosDateDelivered != null && iosDateDelivered.Value < DateTime.Now)
                        {
                            message.DateDelivered = DateUtils.DateTimeToString(iosDateDelivered.Value);
                        }
                        else
                        {
                            message.DateDelivered = StringUtils.EmptyStringBlankSpace;
                        }
                        message.OriginalDateDelivered = Convert.ToDouble(value);
                    }
                    break;
                }
            }
        }
    }
}
