/*
 * Recovers call records from a call_history.db file and keeps only those with no live counterpart.
 * It runs the inherited SQLite recovery with the signature for the file's call table. It then
 * drops every recovered record whose address, raw date and duration match a live row of that
 * table. FillModel maps each column value onto the CallHistory field named by its attribute
 * mapping. The date is stored twice: as formatted text and as the raw integer that the later query
 * compares. Each of the two stages opens its own connection to the same file.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.CallHistory;
using IPhoneRecovery.Util;
using IPhoneRecovery.Util.Exceptions;
using IPhoneRecovery.Util.Sqlite;

namespace IPhoneRecovery.CallHistoryModule.Services
{
    public class CallHistorySQLiteRecovery : AbstractSQLiteRecovery<Models.CallHistory.CallHistory>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            //first check if the current database has the signature we are looking for (probably not needed)

            using (
                var sqliteConnection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath))
                )
            {
                sqliteConnection.Open();

                // SELECT * FROM call is executed but never read. It makes the method throw before
                // any signature is applied when the file has no call table.
                using (
                    var sqliteCommand = new SQLiteCommand("SELECT * FROM call",
                        sqliteConnection))
                {
                    using (SQLiteDataReader dataReader = sqliteCommand.ExecuteReader())
                    {
                        var sqliteSignature = SqLiteTableSignatures.Find("HomeDomain", "call_history.db", "call");
                        TablePatterns = sqliteSignature.TablePatterns;
                    }
                }
            }


            // Runs with the patterns just stored; its output is read back from Recovered below.
            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);



            using (
                var sqliteConnection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath))
                )
            {
                sqliteConnection.Open();

                foreach (var resultCallHistory in Recovered)
                {
                    // Records with a null or empty address are skipped and never reach
                    // RecoveredFiltered.
                    if (!string.IsNullOrEmpty(resultCallHistory.Address))
                    {
                        using (
                        var sqliteCommand = new SQLiteCommand(sqliteConnection))
                        {
                            sqliteCommand.Parameters.AddWithValue("@ADDRESS", resultCallHistory.Address);
                            sqliteCommand.Parameters.AddWithValue("@CALLDATE", resultCallHistory.OriginalDate);
                            sqliteCommand.Parameters.AddWithValue("@DURATION", resultCallHistory.Duration);

                            // The raw column value is compared with the raw date the record held.
                            const string strSQLQuery = "SELECT ROWID, address, [date] AS CallDate, duration, flags, id, country_code, network_code FROM call WHERE address == @ADDRESS and CallDate == @CALLDATE and duration == @DURATION";


                            // Call Prepare after setting the Commandtext and Parameters.
                            sqliteCommand.CommandText = strSQLQuery;
                            sqliteCommand.Prepare();



                            using (SQLiteDataReader dataReader = sqliteCommand.ExecuteReader())
                            {
                                // A record is kept only when no live row matches; one match is
                                // enough to exclude it.
                                if (!dataReader.Read())
                                {
                                    RecoveredFiltered.Add(resultCallHistory);
                                }
                            }
                        }
                    }
                }

            }
        }

        public override void FillModel(long columnIndex, object value, ref Models.CallHistory.CallHistory callHistory,
            SQLiteSignature.TablePattern tablePattern)
        {
            foreach (SQLiteSignature.AttributesMapping attributesMapping in tablePattern.AttributesMappings)
            {
                // Only the first mapping for columnIndex is used, and the break below ends the
                // loop. Names must match exactly.
                if (attributesMapping.Column == columnIndex)
                {
                    if (attributesMapping.Name.Equals("address"))
                    {
                        callHistory.Address = value.ToString();
                    }
                    if (attributesMapping.Name.Equals("date"))
                    {
                        try
                        {
                            // The value is taken as whole Unix-style seconds via Convert.ToInt64.
                            // Unlike the zdate handling in CallHistoryIOS8SQLiteRecovery, dates in
                            // the future are still formatted, and there is no int/double type
                            // test.
                            DateTime? dateTime = DateUtils.ConvertFromUnixTimestampToDateTime(Convert.ToInt64(value));
                            if (dateTime != null)
                            {
                                callHistory.Date = DateUtils.DateTimeToString(dateTime.Value);
                            }
                            // Kept as the raw integer because DoRecovery binds it as @CALLDATE
                            // against the stored date column. If a conversion above throws, the
                            // exception is swallowed and this value stays as it was.
                            callHistory.OriginalDate = Convert.ToInt64(value);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (attributesMapping.Name.Equals("duration"))
                    {
                        callHistory.Duration = Convert.ToInt64(value);
                    }
                    if (attributesMapping.Name.Equals("flags"))
                    {
                        callHistory.Flags = Convert.ToInt32(value);
                    }
                    if (attributesMapping.Name.Equals("id"))
                    {
                        callHistory.ContactRowId = Convert.ToInt64(value);
                    }
                    if (attributesMapping.Name.Equals("country_code"))
                    {
                        callHistory.MobileCountryCode = value.ToString();
                    }
                    if (attributesMapping.Name.Equals("network_code"))
                    {
                        callHistory.MobileNetworkCode = value.ToString();
                    }
                    // Any nonzero value marks the record as read; 0 marks it unread.
                    if (attributesMapping.Name.Equals("read"))
                    {
                        var read = (int) (value) != 0;
                        callHistory.Read = read;
                    }
                    break;
                }
            }
        }
    }
}
