/*
 * Recovers deleted calendar events from an iOS 4 Calendar.sqlite database. DoRecovery narrows the
 * CalendarItem signature's table patterns to those tagged iOS4 and runs the base recovery with
 * them. It then keeps in RecoveredFiltered only the recovered appointments that have no matching
 * row left in the live Event table. FillModel maps one raw column value onto an Appointment,
 * choosing the field by the name of the mapping whose Column equals the column index.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using IPhoneRecovery.Infrastructure.Models;
using static IPhoneRecovery.Infrastructure.Models.SQLiteSignature;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.Calendar;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.CalendarsModule.Services
{
    public class AppointmentsIOS4SQLiteRecovery : AbstractSQLiteRecovery<Appointment>
    {
        /// <summary>
        /// Recovery IOS 4 Sqlite3 Database
        /// </summary>
        /// <param name="sqliteDatabaseFileFullPath"></param>
        /// <param name="sender"></param>
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            // TablePatterns is assigned before the base call so that the base recovery runs with
            // the iOS4-only list. A pattern is kept only if one of its SupportedVersions has the
            // exact value "iOS4"; if none do, the list is empty.
            SQLiteSignature signature = SqLiteTableSignatures.Find("HomeDomain", "Calendar.sqlite", "CalendarItem");
            TablePatterns =
                signature.TablePatterns.Where(
                    p => p.SupportedVersions.Any(s => s.Value.Equals("iOS4"))).ToList();

            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            #region

            // A second connection to the same file runs the duplicate check, with one
            // parameterised query per candidate.
            using (var connection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                connection.Open();

                foreach (Appointment recovered in Recovered)
                {
                    // Candidates without a summary are never added to RecoveredFiltered, because
                    // the lookup keys on summary.
                    if (string.IsNullOrEmpty(recovered.Summary))
                        continue;

                    using (var cmd = new SQLiteCommand(connection))
                    {
                        string sql = "SELECT summary, start_date FROM Event where summary=@SUMMARY and ";

                        cmd.Parameters.AddWithValue("@SUMMARY", recovered.Summary);

                        // A null StartTime needs IS NULL, because an = comparison with NULL never
                        // matches in SQL. Otherwise the raw OriginalStartDate string that
                        // FillModel kept is compared, not the converted DateTime.
                        if (recovered.StartTime == null)
                        {
                            sql += "start_date IS NULL";
                        }
                        else
                        {
                            sql += "START_DATE=@STARTDATE";
                            cmd.Parameters.AddWithValue("@STARTDATE", recovered.OriginalStartDate);
                        }

                        cmd.CommandText = sql;
                        cmd.Prepare();

                        using (SQLiteDataReader recoveryReader = cmd.ExecuteReader())
                        {
                            // No row means the event is no longer in the live table, so it counts
                            // as recovered. A live row with the same summary and start date drops
                            // the candidate.
                            if (!recoveryReader.Read())
                                RecoveredFiltered.Add(recovered);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Only the first mapping whose Column equals columnIndex is applied, because of the break
        /// at the end of the loop body. A matched mapping whose name is none of those checked
        /// leaves the appointment unchanged.
        /// </summary>
        public override void FillModel(long columnIndex, object value, ref Appointment appointment, TablePattern tablePattern)
        {
            foreach (AttributesMapping mapping in tablePattern.AttributesMappings)
            {
                if (mapping.Column != columnIndex) continue;

                if (mapping.Name.Equals("summary"))
                {
                    // Summary and Subject both receive the same text.
                    appointment.Summary = value.ToString();
                    appointment.Subject = value.ToString();
                }
                if (mapping.Name.Equals("location_id"))
                {
                    appointment.LocationId = Convert.ToInt64(value);
                }
                if (mapping.Name.Equals("description"))
                {
                    appointment.Description = value.ToString();
                }
                if (mapping.Name.Equals("start_date"))
                {
                    DateTime? date = null;
                    // Dates arrive as int or double. Any other type leaves StartTime unchanged,
                    // but OriginalStartDate still records value.ToString().
                    if (value is int)
                    {
                        date = DateUtils.DoubleToIOSDateTime((double)((int)value));
                    }
                    else if (value is double)
                    {
                        date = DateUtils.DoubleToIOSDateTime((double)value);
                    }

                    if (date != null)
                        appointment.StartTime = date;
                    appointment.OriginalStartDate = value.ToString();
                }
                if (mapping.Name.Equals("start_tz"))
                {
                    appointment.StartTimeZone = value.ToString();
                }
                if (mapping.Name.Equals("end_date"))
                {
                    DateTime? date = null;
                    if (value is int)
                    {
                        date = DateUtils.DoubleToIOSDateTime((double)((int)value));
                    }
                    else if (value is double)
                    {
                        date = DateUtils.DoubleToIOSDateTime((double)value);
                    }
                    if (date != null)
                        appointment.EndTime = date;
                }
                if (mapping.Name.Equals("all_day"))
                {
                    // Any nonzero integer counts as all-day.
                    bool isAllDay = (((int)value) == 0) ? false : true;
                    appointment.AllDay = isAllDay;
                }
                if (mapping.Name.Equals("calendar_id"))
                {
                    appointment.CalendarId = Convert.ToInt64(value);
                }
                if (mapping.Name.Equals("last_modified"))
                {
                    DateTime? date = null;
                    if (value is int)
                    {
                        date = DateUtils.DoubleToIOSDateTime((double)((int)value));
                    }
                    else if (value is double)
                    {
                        date = DateUtils.DoubleToIOSDateTime((double)value);
                    }
                    // Dates at or after the current time are discarded, so only past last-modified
                    // times are stored.
                    if (date != null && ((DateTime)date).CompareTo(DateTime.Now) < 0)
                        appointment.LastModifiedTime = date;
                }
                if (mapping.Name.Equals("creation_date"))
                {
                    DateTime? date = null;
                    if (value is int)
                    {
                        date = DateUtils.DoubleToIOSDateTime((double)((int)value));
                    }
                    else if (value is double)
                    {
                        date = DateUtils.DoubleToIOSDateTime((double)value);
                    }
                    // The same past-only rule as last_modified applies here.
                    if (date != null && ((DateTime)date).CompareTo(DateTime.Now) < 0)
                        appointment.CreationDate = date;
                }
                break;
            }
        }
    }
}
