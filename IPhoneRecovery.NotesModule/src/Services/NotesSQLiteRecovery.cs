/*
 * Recovers note rows of the ZNOTE table in a notes SQLite database and keeps those that have a
 * title and a creation date and match no live row. DoRecovery first queries ZNOTE and loads the
 * table patterns for it. It then runs the base recovery and compares each recovered note with the
 * live rows by summary and title, adding unmatched notes to RecoveredFiltered. FillModel is the
 * per-column step: it maps a value onto a Note through the pattern's attribute mappings and turns
 * the two date columns into display strings.
 */
using System;
using System.ComponentModel;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.Notes;
using IPhoneRecovery.NotesModule.Properties;
using System.Windows.Controls;
using System.Windows;
using IPhoneRecovery.Util;
using System.Data.SQLite;

namespace IPhoneRecovery.NotesModule.Services
{
    public class NotesSQLiteRecovery : AbstractSQLiteRecovery<Note>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender) {
            // This runs outside the try below, so if ZNOTE cannot be queried, ExecuteReader throws
            // and the exception leaves this method before any recovery.
            using(SQLiteConnection connection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath))) { 
                connection.Open();
                using(SQLiteCommand command = new SQLiteCommand("SELECT * FROM ZNOTE", connection)) {
                    using(SQLiteDataReader reader = command.ExecuteReader()) {
                        // Sets the patterns for ZNOTE in the HomeDomain notes.sqlite database
                        // before the base recovery runs.
                        var info = SqLiteTableSignatures.Find("HomeDomain", "notes.sqlite", "ZNOTE");
                        TablePatterns = info.TablePatterns;
                    }
                }
            }
            // Any exception from here on is swallowed, and the method returns with whatever
            // RecoveredFiltered already holds.
            try {
                base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);
                using(SQLiteConnection connection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath))) {
                    connection.Open();
                    foreach(Note recovery in Recovered) {
                        // The hyphen placeholder that FillModel writes for unusable dates is not
                        // empty, so notes carrying it still pass.
                        bool valid = (!String.IsNullOrEmpty(recovery.Title) && !String.IsNullOrEmpty(recovery.CreationDate));
                        if(valid) {
                            using(SQLiteCommand filterCommand = new SQLiteCommand(connection)) {
                                // One query is built per note. For example, summary "Buy milk" and
                                // title "Shopping" give "where ZSUMMARY=@ZSUMMARY AND
                                // ZTITLE=@ZTITLE", with both values bound as parameters.
                                string sqlCommandString = "SELECT ZSUMMARY, ZTITLE FROM ZNOTE where";
                                // A null summary matches live rows whose ZSUMMARY is NULL or
                                // empty.
                                if(recovery.Summary == null)
                                    sqlCommandString += " (ZSUMMARY IS NULL OR ZSUMMARY='')";
                                else {
                                        sqlCommandString += " ZSUMMARY=@ZSUMMARY";
                                        filterCommand.Parameters.AddWithValue("@ZSUMMARY", recovery.Summary);
                                }

                                if(recovery.Title == null)
                                    sqlCommandString += " AND ZTITLE IS NULL";
                                else {
                                    sqlCommandString += " AND ZTITLE=@ZTITLE";
                                    filterCommand.Parameters.AddWithValue("@ZTITLE", recovery.Title);
                                }

                                filterCommand.CommandText = sqlCommandString;
                                filterCommand.Prepare();

                                using(SQLiteDataReader filterReader = filterCommand.ExecuteReader()) {
                                    // With no live row of the same summary and title, the note is
                                    // absent from the live table and is kept.
                                    if(!filterReader.Read()) {
                                        RecoveredFiltered.Add(recovery);
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch(Exception) { }
        }

        /// <summary>
        /// Takes the first mapping whose Column equals columnIndex and stops there, whether or not
        /// its Name is handled; a column with no mapping leaves the note unchanged.
        /// </summary>
        public override void FillModel(long columnIndex, Object value, ref Note note, IPhoneRecovery.Infrastructure.Models.SQLiteSignature.TablePattern tablePattern) { 
            foreach(IPhoneRecovery.Infrastructure.Models.SQLiteSignature.AttributesMapping attribute in tablePattern.AttributesMappings) {
                if(attribute.Column == columnIndex) { 
                    if(attribute.Name.Equals("ZBODY")) { 
                        // The value must be a boxed int, or the cast throws.
                        note.NoteBodyId = (long) (int) value;
                        break;
                    }
                    else if(attribute.Name.Equals("ZCREATIONDATE")) { 
                        DateTime? modificationDate = null;
                        // UInt32 values, Int64 values and Double values of at least 1 are
                        // converted; other types and doubles below 1 give no date.
                        if(value is UInt32)
                            modificationDate = DateUtils.DoubleToIOSDateTime(Convert.ToDouble((UInt32) value));
                        else if(value is Double && (Double) value >= 1)
                            modificationDate = DateUtils.DoubleToIOSDateTime(Convert.ToDouble((Double) value));
                        else if(value is Int64)
                            modificationDate = DateUtils.DoubleToIOSDateTime(Convert.ToDouble((Int64) value));
                        // A missing date, or one not earlier than the current time, becomes the
                        // hyphen placeholder.
                        if(modificationDate.HasValue && modificationDate.Value < DateTime.Now)
                            note.CreationDate = DateUtils.DateTimeToString(modificationDate.Value);
                        else
                            note.CreationDate = IPhoneRecovery.Util.StringUtils.EmptyStringHyphen;
                        // The raw number is kept whether or not a display date was made.
                        note.OriginalCreationDate = Convert.ToDouble(value);
                        break;
                    } else if(attribute.Name.Equals("ZMODIFICATIONDATE")) {
                        // Follows the same conversion and placeholder rules as the creation date.
                        DateTime? modificationDate = null;
                        if(value is UInt32)
                            modificationDate = DateUtils.DoubleToIOSDateTime(Convert.ToDouble((UInt32) value));
                        else if(value is Double && (Double) value >= 1)
                            modificationDate = DateUtils.DoubleToIOSDateTime(Convert.ToDouble((Double) value));
                        else if(value is Int64)
                            modificationDate = DateUtils.DoubleToIOSDateTime(Convert.ToDouble((Int64)value));
                        if(modificationDate.HasValue && modificationDate.Value < DateTime.Now)
                            note.ModificationDate = DateUtils.DateTimeToString(modificationDate.Value);
                        else
                            note.ModificationDate = IPhoneRecovery.Util.StringUtils.EmptyStringHyphen;
                        note.OriginalModificationDate = Convert.ToDouble(value);
                        break;
                    } else if(attribute.Name.Equals("ZSUMMARY")) {
                        note.Summary = value.ToString();
                        break;
                    } else if(attribute.Name.Equals("ZTITLE")) { 
                        note.Title = value.ToString();
                        break;
                    }
                    break;
                }
            }    
        }

        
    }
}
