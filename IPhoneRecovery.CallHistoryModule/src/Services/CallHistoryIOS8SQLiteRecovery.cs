/*
 * Recovers call records from an iOS call-history store and keeps only those absent from the live
 * table. It runs the inherited SQLite recovery with the signature for the zcallrecord table. It
 * then reopens the same file and queries ZCALLRECORD by address, formatted date and duration for
 * each recovered record. FillModel copies each column value into the CallHistory field named by
 * the matching attribute mapping. It turns the date into display text and also stores it as the
 * raw OriginalDate.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.CallHistoryModule.Services
{
    public class CallHistoryIOS8SQLiteRecovery : AbstractSQLiteRecovery<Models.CallHistory.CallHistory>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            //first check if the current database has the signature we are looking for (probably not needed)
            var sqliteSignature = SqLiteTableSignatures.Find("HomeDomain", "CallHistory.storedata", "zcallrecord");
            // The signature's table patterns are stored before the inherited DoRecovery runs, and
            // that run's results are read back afterwards from Recovered.
            TablePatterns = sqliteSignature.TablePatterns;


            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);


            using (
                var sqliteConnection =
                    new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                sqliteConnection.Open();

                foreach (var resultCallHistory in Recovered)
                {
                    // Records with a null or empty address are dropped entirely: they are neither
                    // queried nor added to RecoveredFiltered.
                    if (!string.IsNullOrEmpty(resultCallHistory.Address))// Prevent Null Address
                    {
                        SQLiteCommand sqliteCommand = null;
                        using (sqliteCommand = new SQLiteCommand(sqliteConnection))
                        {
                            // The date is matched as text. SQLite adds 978307200 to ZDATE and
                            // formats the result as local time, so a row matches only when
                            // DateUtils.DateTimeToString produced the same text for the recovered
                            // Date.
                            string strSQLQuery =
                                "SELECT Z_PK, ZADDRESS, datetime(ZDATE + 978307200, 'unixepoch','localtime') AS CallDate, ZDURATION, ZCALLTYPE FROM ZCALLRECORD WHERE ZADDRESS == @ZADDRESS and CallDate == @CALLDATE and ZDURATION == @ZDURATION";

                            sqliteCommand.Parameters.AddWithValue("@ZADDRESS", resultCallHistory.Address);
                            sqliteCommand.Parameters.AddWithValue("@CALLDATE", resultCallHistory.Date);
                            sqliteCommand.Parameters.AddWithValue("@ZDURATION", resultCallHistory.Duration);

                            // Call Prepare after setting the Commandtext and Parameters.
                            sqliteCommand.CommandText = strSQLQuery;
                            sqliteCommand.Prepare();

                            using (SQLiteDataReader dataReader = sqliteCommand.ExecuteReader())
                            {
                                // A record is kept only when the query returns no row; a single
                                // live row with the same address, date and duration is enough to
                                // exclude it.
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

        public override void FillModel(long columnIndex, object value, ref Models.CallHistory.CallHistory callHistory, SQLiteSignature.TablePattern tablePattern)
        {
            foreach (SQLiteSignature.AttributesMapping attributesMapping in tablePattern.AttributesMappings)
            {
                // Only the first mapping whose Column equals columnIndex is applied, because the
                // break below ends the loop. Names are compared case-sensitively.
                if (attributesMapping.Column == columnIndex)
                {
                    if (attributesMapping.Name.Equals("zaddress"))
                    {
                        callHistory.Address = value.ToString();
                    }
                    if (attributesMapping.Name.Equals("zdate"))
                    {
                        // A failing conversion is swallowed. By then Date may already be set, but
                        // OriginalDate keeps whatever it held before.
                        try
                        {
                            DateTime? dateTime = null;
                            // Only boxed int and double values are converted. Any other type, such
                            // as a long, leaves dateTime null, so Date becomes the blank-space
                            // string while OriginalDate still receives the numeric value.
                            if (value is int)
                            {
                                dateTime = DateUtils.DoubleToIOSDateTime((int) value);
                            }
                            if (value is double)
                            {
                                dateTime = DateUtils.DoubleToIOSDateTime((double) value);
                            }
                            // A date that converts to a moment not earlier than now is shown as
                            // blank rather than as a future time.
                            if (dateTime != null && dateTime.Value < DateTime.Now)
                            {
                                callHistory.Date = DateUtils.DateTimeToString(dateTime.Value);
                            }
                            else
                            {
                                callHistory.Date = StringUtils.EmptyStringBlankSpace;
                            }
                            callHistory.OriginalDate = Convert.ToDouble(value);
                        }
                        catch (Exception)
                        {
                        }
                       
                    }

                    if (attributesMapping.Name.Equals("zfacetimedata"))
                    {
                        callHistory.ZFaceTimeData = Convert.ToInt64(value);
                    }
                    if (attributesMapping.Name.Equals("zoriginated"))       // IsOutgoing (true/false)
                    {
                        callHistory.ZOriginated = Convert.ToBoolean(value);
                    }
                    if (attributesMapping.Name.Equals("zduration")) // Call Duration in seconds
                    {

                        callHistory.Duration = Convert.ToInt64(value);
                    }
                    if (attributesMapping.Name.Equals("zcalltype"))
                    {
                        callHistory.Flags = Convert.ToInt32(value); 
                    }
                    if (attributesMapping.Name.Equals("zios_country_code")) // CountryCode
                    {
                        callHistory.MobileCountryCode = value.ToString();
                    }
                    break;
                }
            }
        }

    }
}
