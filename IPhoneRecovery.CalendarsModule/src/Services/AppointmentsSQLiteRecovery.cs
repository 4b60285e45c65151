/*
 * Recovers calendar appointments from an iOS Calendar.sqlite database and keeps only those no
 * longer present as live CalendarItem rows. DoRecovery loads the table patterns for the HomeDomain
 * Calendar.sqlite CalendarItem signature and runs the base recovery pass. It then queries the live
 * table for each appointment in Recovered by summary and start date, and adds unmatched ones to
 * RecoveredFiltered. FillModel maps one column value onto an appointment, using the pattern's
 * attribute mappings to turn a column index into a field name.
 */
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.Calendar;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.CalendarsModule.Services
{
    using System;
    using System.Data.SQLite;
    using System.Windows;
    using System.ComponentModel;

    using Infrastructure.Services;
    using Infrastructure.Models;


    /// <summary>
    /// Class used to recover appointments from iPhone backup SQLite data
    /// </summary>
    public class AppointmentsSQLiteRecovery : AbstractSQLiteRecovery<Appointment>
    {        
        public override void DoRecovery(String sqliteDatabaseFileFullPath,ref BackgroundWorker sender)
        {
            // The signature lookup must happen before the base call, so the base pass works with
            // this table's patterns.
            SQLiteSignature sqLiteTableSignature = SqLiteTableSignatures.Find("HomeDomain", "Calendar.sqlite", "CalendarItem");
            TablePatterns = sqLiteTableSignature.TablePatterns;

            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            // A single connection to the same database file serves every lookup in the loop below.
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                conn.Open();

                foreach (Appointment appointment in Recovered)
                {
                    // Appointments with a null or empty summary are never checked and never reach
                    // RecoveredFiltered.
                    if (!String.IsNullOrEmpty(appointment.Summary))
                    {
                        using (SQLiteCommand command = new SQLiteCommand(conn))
                        {
                            // SQLite identifiers are case-insensitive, so START_DATE below matches
                            // the start_date column.
                            string commandText = "SELECT summary, start_date FROM CalendarItem where summary=@SUMMARY and ";

                            command.Parameters.AddWithValue("@SUMMARY", appointment.Summary);

                            // StartTime is only set when FillModel could convert the raw value, so
                            // an appointment without it is matched against rows whose start_date
                            // IS NULL.
                            if (!appointment.StartTime.HasValue)
                            {
                                commandText += "start_date IS NULL";
                            }
                            else
                            {
                                commandText += "START_DATE=@STARTDATE";
                                // The comparison uses the raw start_date text captured by
                                // FillModel, not the converted DateTime.
                                command.Parameters.AddWithValue("@STARTDATE", appointment.OriginalStartDate);
                            }

                            command.CommandText = commandText;
                            command.Prepare();

                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                // No live row with the same summary and start date means the
                                // appointment exists only in recovered data, so it is kept. If a
                                // live row matches, it is dropped as a duplicate.
                                if (!reader.Read())
                                {
                                    RecoveredFiltered.Add(appointment);
                                }
                            }
                        }

                    }
                }
            }
        }


        /// <summary>
        /// Fills an appointment based on its attributes
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="value"></param>
        /// <param name="appointment"></param>
        /// <param name="tablePattern"></param>
        public override void FillModel(long columnIndex,Object value,ref Appointment appointment,SQLiteSignature.TablePattern tablePattern)
        {
            // Only the first mapping whose Column equals columnIndex is applied, because of the
            // break at the end. A column with no mapping leaves the appointment unchanged.
            foreach (var attribute in tablePattern.AttributesMappings)
            {
                if (attribute.Column == columnIndex)
                {
                    // Name checks are exact, case-sensitive string comparisons.
                    if (attribute.Name.Equals("summary"))
                    {
                        // The summary fills both Summary and Subject, so DoRecovery's Summary
                        // check and the list display see the same text.
                        appointment.Summary = value.ToString();
                        appointment.Subject = value.ToString();
                    }
                    if (attribute.Name.Equals("location_id"))
                    {
                        appointment.LocationId = Convert.ToInt64(value);
                    }
                    if (attribute.Name.Equals("description"))
                    {
                        appointment.Description = value.ToString();
                    }
                    if (attribute.Name.Equals("start_date"))
                    {
                        
                        // Only boxed Int32 or Double values are converted. Any other type leaves
                        // StartTime as it was.
                        DateTime? startDate = null;
                        if (value is Int32)
                        {
                            startDate = DateUtils.DoubleToIOSDateTime((Int32)value);
                        }
                        else if (value is Double)
                        {
                            startDate = DateUtils.DoubleToIOSDateTime((Double)value);
                        }
                        if (startDate.HasValue)
                        {
                            appointment.StartTime = startDate;
                        }
                        // The raw value's text is stored whether or not conversion succeeded.
                        // DoRecovery uses it as the @STARTDATE parameter.
                        appointment.OriginalStartDate = value.ToString();
                    }

                    if (attribute.Name.Equals("start_tz"))
                    {
                        appointment.StartTimeZone = value.ToString();
                    }
                    if (attribute.Name.Equals("end_date"))
                    {
                        DateTime? endDate = null;
                        if (value is Int32)
                        {
                            endDate = DateUtils.DoubleToIOSDateTime((Int32)value);
                        }
                        else if (value is Double)
                        {
                            endDate = DateUtils.DoubleToIOSDateTime((Double)value);
                        }
                        if (endDate.HasValue)
                        {
                            appointment.EndTime = endDate;
                        }
                    }
                    if (attribute.Name.Equals("all_day"))
                    {
                        // The value must be a boxed Int32 here; unboxing any other type throws
                        // InvalidCastException. Any nonzero value means all day, so 1 gives true
                        // and 0 gives false.
                        var allDay = (Int32)value != 0;
                        appointment.AllDay = allDay;
                    }
                    if (attribute.Name.Equals("calendar_id"))
                    {
                        appointment.CalendarId = Convert.ToInt64(value);
                    }
                    if (attribute.Name.Equals("last_modified"))
                    {
                        
                        DateTime? lastModified = null;
                        if (value is Int32)
                        {
                            lastModified = DateUtils.DoubleToIOSDateTime((Int32)value);
                        }
                        else if (value is Double)
                        {
                            lastModified = DateUtils.DoubleToIOSDateTime((Double)value);
                        }
                        // Timestamps at or after the current time are discarded. For example, a
                        // value decoding to a date next year leaves LastModifiedTime unset.
                        if (lastModified.HasValue && 
                            lastModified.Value < DateTime.Now)
                        {
                            appointment.LastModifiedTime = lastModified;
                        }
                    }
                    if (attribute.Name.Equals("creation_date"))
                    {
                        DateTime? creationDate = null;
                        if (value is Int32)
                        {
                            creationDate = DateUtils.DoubleToIOSDateTime((Int32)value);
                        }
                        else if (value is Double)
                        {
                            creationDate = DateUtils.DoubleToIOSDateTime((Double)value);
                        }
                        // The same rule applies as for last_modified: only creation dates earlier
                        // than DateTime.Now are kept.
                        if (creationDate.HasValue &&
                            creationDate.Value < DateTime.Now)
                        {
                            appointment.CreationDate = creationDate;
                        }
                    }
                    // Stops after the first matching mapping, so later mappings for the same
                    // column are ignored.
                    break;
                }
            }
        }
    }
}
