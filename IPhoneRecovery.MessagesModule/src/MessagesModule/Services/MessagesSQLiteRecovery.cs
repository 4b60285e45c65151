/*
 * Recovers message rows from a SQLite messages database and keeps those missing from its live
 * table. DoRecovery loads the table patterns for the MESSAGE table and runs the base recovery. It
 * then queries the database once for each recovered message that has text and a usable
 * OriginalDate, and adds the message to RecoveredFiltered when no live row matches. FillModel maps
 * one raw column value into a Message field, chosen by the name of the first attribute mapping on
 * that column. It turns numeric dates into display strings while keeping the raw numbers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Globalization;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.Messages;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.MessagesModule.Services
{
    public class MessagesSQLiteRecovery : AbstractSQLiteRecovery<Message>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            using (var cnn = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                cnn.Open();
                using (var sqlCommand = new SQLiteCommand("SELECT * FROM MESSAGE", cnn))
                using (var sqlDataReader = sqlCommand.ExecuteReader())
                {
                    // copy resource pattern in patterns variable
                    SQLiteSignature sqliteSignature = SqLiteTableSignatures.Find("HomeDomain", "sms.db", "MESSAGE");
                    TablePatterns = sqliteSignature.TablePatterns;
                }
            }

            // Runs the generic recovery with the patterns assigned above; the loop below reads the
            // Recovered list only after this returns.
            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            // move recovered to recoveredFiltered those that are not in database (not deleted and not already recovered)
            using (var cnn = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                cnn.Open();
                foreach (var recoveredMessage in Recovered)
                {
                    // Messages with null or empty text are never checked or kept, because the
                    // lookup is by text.
                    if (!String.IsNullOrEmpty(recoveredMessage.Text))
                    {
                        // Messages whose OriginalDate equals double.MinValue are skipped and so
                        // never reach RecoveredFiltered.
                        if (!recoveredMessage.OriginalDate.Equals(double.MinValue))
                        {
                                using (SQLiteCommand command = new SQLiteCommand(cnn))
                                {
                                    String sqlCommand = String.Empty;
                                    if (recoveredMessage.OriginalDate <= 0)
                                    {
                                        sqlCommand = "SELECT text, date FROM message where text=@TEXT";
                                        // Parameters carry the text as a value, so quotes in a
                                        // message need no escaping.
                                        command.Parameters.AddWithValue("@TEXT", recoveredMessage.Text);

                                    }
                                    else
                                    {
                                        sqlCommand = "SELECT text, date FROM message where text=@TEXT and date=@DATE";
                                        command.Parameters.AddWithValue("@TEXT", recoveredMessage.Text);
                                        command.Parameters.AddWithValue("@DATE", recoveredMessage.OriginalDate);
                                    }

                                    command.CommandText = sqlCommand;

                                    command.Prepare();

                                    using (var sqliteDataReader = command.ExecuteReader())
                                    {
                                        // No matching live row means the recovered message is not
                                        // in the table now, so it is kept.
                                        if (!sqliteDataReader.Read())
                                        {
                                            RecoveredFiltered.Add(recoveredMessage);
                                        }
                                    }
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first mapping whose Column equals columnIndex is used: every branch ends in
        /// break, including the fall-through for unknown names. Later mappings on the same column
        /// are therefore ignored, and a column with no mapping leaves message unchanged.
        /// </summary>
        public override void FillModel(long columnIndex, object value, ref Message message,
            SQLiteSignature.TablePattern tablePattern)
        {
            foreach (var attribute in tablePattern.AttributesMappings)
            {
                if (attribute.Column == columnIndex)
                {
                    if (attribute.Name.Equals("guid"))
                    {
                        // value.ToString() throws on a null value in the string branches.
                        message.Guid = value.ToString();
                        break;
                    }
                    if (attribute.Name.Equals("text"))
                    {
                        message.Text = value.ToString();
                        break;
                    }
                    if (attribute.Name.Equals("handle_id"))
                    {
                        // The unboxing cast needs a boxed int; a long or any other type throws
                        // InvalidCastException. The id is written in the invariant culture.
                        message.HandleId = ((int)value).ToString(CultureInfo.InvariantCulture);
                        break;
                    }
                    if (attribute.Name.Equals("service"))
                    {
                        message.Service = value.ToString();
                        break;
                    }
                    if (attribute.Name.Equals("account"))
                    {
                        message.Account = value.ToString();
                        break;
                    }
                    if (attribute.Name.Equals("account_guid"))
                    {
                        message.AccountGuid = value.ToString();
                        break;
                    }
                    if (attribute.Name.Equals("date"))
                    {
                        // Only int and double are converted; any other type leaves dateTime null,
                        // so Date becomes EmptyStringBlankSpace. A converted time later than
                        // DateTime.Now is blanked the same way, while OriginalDate still keeps the
                        // raw number.
                        DateTime? dateTime = null;
                        if (value is int)
                        {
                            dateTime = DateUtils.DoubleToIOSDateTime((double)(int)value);
                        }
                        else if (value is double)
                        {
                            dateTime = DateUtils.DoubleToIOSDateTime((double)value);
                        }

                        if (dateTime.HasValue && dateTime.Value < DateTime.Now)
                        {
                            message.Date = DateUtils.DateTimeToString(dateTime.Value);
                        }
                        else
                        {
                            message.Date = StringUtils.EmptyStringBlankSpace;
                        }
                        message.OriginalDate = Convert.ToDouble(value);
                        break;
                    }
                    if (attribute.Name.Equals("date_read"))
                    {
                        DateTime? dateTime = null;
                        if (value is int)
                        {
                            dateTime = DateUtils.DoubleToIOSDateTime((double)(int)value);
                        }
                        else if (value is double)
                        {
                            dateTime = DateUtils.DoubleToIOSDateTime((double)value);
                        }

                        // A value that converts exactly to DateUtils.IOSDateTimeOffset gives an
                        // empty string, unlike the EmptyStringBlankSpace used for unconvertible or
                        // future times.
                        DateTime offset = DateUtils.IOSDateTimeOffset;
                        if (dateTime.HasValue && offset == dateTime.GetValueOrDefault())
                        {
                            message.DateRead = "";
                        }
                        else if (dateTime.HasValue && dateTime.Value < DateTime.Now)
                        {
                            message.DateRead = DateUtils.DateTimeToString(dateTime.Value);
                        }
                        else
                        {
                            message.DateRead = StringUtils.EmptyStringBlankSpace;
                        }
                        message.OriginalDateRead = Convert.ToDouble(value);
                        break;
                    }
                    if (attribute.Name.Equals("date_delivered"))
                    {
                        DateTime? dateTime = null;
                        if (value is int)
                        {
                            dateTime = DateUtils.DoubleToIOSDateTime((double)(int)value);
                        }
                        else if (value is double)
                        {
                            dateTime = DateUtils.DoubleToIOSDateTime((double)value);
                        }

                        // Applies the same three-way rule as date_read to the delivery time.
                        DateTime offset = DateUtils.IOSDateTimeOffset;
                        if (dateTime.HasValue && offset == dateTime.GetValueOrDefault())
                        {
                            message.DateDelivered = "";
                        }
                        else if (dateTime.HasValue && dateTime.Value < DateTime.Now)
                        {
                            message.DateDelivered = DateUtils.DateTimeToString(dateTime.Value);
                        }
                        else
                        {
                            message.DateDelivered = StringUtils.EmptyStringBlankSpace;
                        }
                        message.OriginalDateDelivered = Convert.ToDouble(value);
                        break;
                    }
                    if (attribute.Name.Equals("is_from_me"))
                    {
                        // Any nonzero int sets IsFromMe; the unboxing cast throws for values that
                        // are not int.
                        bool isFromMe = !((int)(value) == 0);
                        message.IsFromMe = isFromMe;
                        break;
                    }
                    break;
                }
            }
        }
    }
}
