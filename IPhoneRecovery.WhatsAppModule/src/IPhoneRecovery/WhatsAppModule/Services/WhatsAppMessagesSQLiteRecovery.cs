/*
 * Recovers WhatsApp message records from the ZWAMESSAGE table of ChatStorage.sqlite and keeps only
 * those that no longer match a row in the live table. DoRecovery loads the table signature, runs
 * the base recovery pass, and then reads the Recovered list. FillModel copies one column value
 * into a message by finding the signature mapping for that column index. Each candidate with text
 * and an acceptable JID is looked up in the live database. Candidates with no matching row go to
 * RecoveredFiltered.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Text.RegularExpressions;

using IPhoneRecovery.Models.Messages;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.WhatsAppModule.Services
{
    public class WhatsAppMessagesSQLiteRecovery : AbstractSQLiteRecovery<WhatsAppMessage>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            // The signature's TablePatterns must be assigned before base.DoRecovery runs, because
            // that is the only place this method sets them.
            SQLiteSignature signature = SqLiteTableSignatures.Find("net.whatsapp.WhatsApp", "ChatStorage.sqlite", "ZWAMESSAGE");
            TablePatterns = signature.TablePatterns;
            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            // A second connection to the same file is opened after the base pass, so candidates
            // can be checked against the rows the table still holds.
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                connection.Open();
                foreach (WhatsAppMessage message in Recovered)
                {
                    // Candidates with null or empty text are dropped without any lookup.
                    if (!String.IsNullOrEmpty(message.ZText))
                    {
                        if (!string.IsNullOrEmpty(message.ZFromJid))
                        {
                            Regex reg = new Regex(@"\d{12}@s.whatsapp.net", RegexOptions.None);
                            if (!reg.IsMatch(message.ZFromJid))
                                continue;
                        }
                        else if (!string.IsNullOrEmpty(message.ZToJid))
                        {
                            Regex reg = new Regex(@"\d{12}@s.whatsapp.net", RegexOptions.None);
                            if (!reg.IsMatch(message.ZToJid))
                                continue;
                        }

                        using (SQLiteCommand query = new SQLiteCommand(connection))
                        {
                            query.Parameters.AddWithValue("@ZFROMJID", message.ZFromJid);
                            query.Parameters.AddWithValue("@ZTEXT", message.ZText);
                            query.Parameters.AddWithValue("@ZTOJID", message.ZToJid);
                            query.Parameters.AddWithValue("@ZMESSAGEDATE", message.OriginalDate);
                            query.Parameters.AddWithValue("@ZSTANZAID", message.ZStandZAid);

                            // A candidate counts as still present only if sender or recipient,
                            // text, raw date and stanza id all match one row.
                            query.CommandText = @"SELECT Z_PK, ZFROMJID, ZTOJID, ZSTANZAID FROM ZWAMESSAGE where (ZFROMJID=@ZFROMJID or ZTOJID=@ZTOJID) and ZTEXT=@ZTEXT and ZMESSAGEDATE=@ZMESSAGEDATE and ZSTANZAID=@ZSTANZAID";
                            query.Prepare();
                            using (SQLiteDataReader reader = query.ExecuteReader())
                            {
                                // One successful Read means the message still exists in the table.
                                // Only an empty result marks it as recovered-only.
                                if (reader.Read() == false)
                                {
                                    RecoveredFiltered.Add(message);
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void FillModel(long columnIndex, object value, ref WhatsAppMessage message, SQLiteSignature.TablePattern tablePattern)
        {
            // Only the first mapping whose Column equals columnIndex is applied, because of the
            // break at the end. Names are compared case-sensitively.
            foreach (SQLiteSignature.AttributesMapping attributesMapping in tablePattern.AttributesMappings)
            {
                if (attributesMapping.Column == columnIndex)
                {
                    if (attributesMapping.Name.Equals("ZISFROMME"))
                    {
                        // The unboxing cast requires value to be a boxed Int32.
                        message.IsFromMe = (int)value != 0 ? true : false;
                    }
                    if (attributesMapping.Name.Equals("ZMessageDate"))
                    {
                        Nullable<DateTime> date = null;
                        // Only Int32 and Double values are converted. Any other type leaves date
                        // null, and so does a date later than the current time. In both cases the
                        // display string is blank.
                        if (value is System.Int32)
                        {
                            date = DateUtils.DoubleToIOSDateTime((double)((Int32)value));
                        }
                        else if (value is System.Double)
                        {
                            date = DateUtils.DoubleToIOSDateTime((double)value);
                        }

                        if ((date!=null) && (date.Value < DateTime.Now))
                        {
                            message.Date = DateUtils.DateTimeToString(date.Value);
                        }
                        else
                        {
                            message.Date = StringUtils.EmptyStringBlankSpace;
                        }

                        // The raw numeric value is kept unconverted so the ZMESSAGEDATE equality
                        // lookup in DoRecovery compares against exactly what the table stores.
                        message.OriginalDate = Convert.ToDouble(value);
                    }
                    if (attributesMapping.Name.Equals("ZFromJid"))
                    {
                        message.ZFromJid = value.ToString();
                    }
                    if (attributesMapping.Name.Equals("ZPushName"))
                    {
                        message.ZPushName = value.ToString();
                    }
                    if (attributesMapping.Name.Equals("ZStandZAid"))
                    {
                        message.ZStandZAid = value.ToString();
                    }
                    if (attributesMapping.Name.Equals("ZText"))
                    {
                        message.ZText = value.ToString();
                    }
                    if (attributesMapping.Name.Equals("ZToJid"))
                    {
                        message.ZToJid = value.ToString();
                    }
                    break;
                }
            }
        }

    }
}
