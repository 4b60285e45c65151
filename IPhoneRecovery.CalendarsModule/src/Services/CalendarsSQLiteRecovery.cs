/*
 * Recovers deleted calendars from the Calendar table of a Calendar.sqlite database. DoRecovery
 * first queries the live Calendar table and loads the matching signature's table patterns, then
 * runs the base recovery. It then keeps in RecoveredFiltered only the recovered calendars whose
 * title has no row left in that table. FillModel copies store_id and title values onto a Calendar
 * by column index.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Windows;
using IPhoneRecovery.Infrastructure.Models;
using static IPhoneRecovery.Infrastructure.Models.SQLiteSignature;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.Calendar;

namespace IPhoneRecovery.CalendarsModule.Services
{
    public class CalendarsSQLiteRecovery : AbstractSQLiteRecovery<Calendar>
    {
        /// <summary>
        /// Recovery Sqlite3 Database
        /// </summary>
        /// <param name="sqliteDatabaseFileFullPath"></param>
        /// <param name="sender"></param>
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            using (var connection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                connection.Open();
                // Opening a reader on Calendar makes a file without that table raise an SQLite
                // error here, before any pattern is loaded or the base recovery starts.
                using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT * FROM Calendar", connection))
                {
                    using (cmd.ExecuteReader())
                    {
                        //determine the signature
                        SQLiteSignature signature = SqLiteTableSignatures.Find("HomeDomain", "Calendar.sqlite", "Calendar");
                        // Unlike the iOS 4 appointment recovery, every pattern of the signature is
                        // used, with no version filter.
                        TablePatterns = signature.TablePatterns;
                    }
                }
            }

            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            using (var connection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                connection.Open();

                foreach (Calendar recovered in Recovered)
                {
                    // Untitled candidates are skipped because the check keys only on title. Any
                    // candidate whose title matches a live calendar's title is dropped, whatever
                    // its other fields hold.
                    if (string.IsNullOrEmpty(recovered.Title))
                        continue;

                    using (var cmd = new SQLiteCommand(connection))
                    {
                        cmd.Parameters.AddWithValue("@TITLE", recovered.Title);

                        cmd.CommandText = "SELECT title FROM Calendar where title=@TITLE";
                        cmd.Prepare();

                        using (SQLiteDataReader recoveryReader = cmd.ExecuteReader())
                        {
                            if (!recoveryReader.Read())
                                RecoveredFiltered.Add(recovered);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create new Property in respect to table pattern
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="value"></param>
        /// <param name="calendar"></param>
        /// <param name="tablePattern"></param>
        public override void FillModel(long columnIndex, object value, ref Calendar calendar, TablePattern tablePattern)
        {
            foreach (AttributesMapping mapping in tablePattern.AttributesMappings)
            {
                // There is no break here, so every mapping with this column index is applied in
                // turn.
                if (mapping.Column != columnIndex) continue;

                if (mapping.Name.Equals("store_id"))
                {
                    calendar.StoreId = Convert.ToInt64(value);
                }

                if (mapping.Name.Equals("title"))
                {
                    calendar.Title = value.ToString();
                }
            }
        }
    }
}
