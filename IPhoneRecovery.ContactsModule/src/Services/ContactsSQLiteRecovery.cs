/*
 * Recovers ABPerson contact records from AddressBook.sqlite and keeps only those whose names no
 * longer appear in the live table. DoRecovery first queries ABPerson, then loads that table's
 * signature patterns into TablePatterns and runs the base recovery. It then reopens the database
 * and checks each recovered contact by first and last name; contacts with no matching row go to
 * RecoveredFiltered. FillModel writes a column value onto the Contact property named by the
 * pattern's attribute mapping, and turns the two timestamp columns into display strings through
 * DateUtils.
 */
using System;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Infrastructure.Services;
using System.Data.SQLite;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.ContactsModule.Services
{
    public class ContactsSQLiteRecovery:AbstractSQLiteRecovery<Contact>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref System.ComponentModel.BackgroundWorker sender)
        {

            using (SQLiteConnection mConnection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                mConnection.Open();
                // ExecuteReader on ABPerson throws if the table cannot be queried, which stops
                // DoRecovery before the signature lookup and the base run; no row is read from
                // this reader.
                using (SQLiteCommand mCommand = new SQLiteCommand("SELECT * FROM ABPerson", mConnection))
                {
                    using (SQLiteDataReader mReader = mCommand.ExecuteReader())
                    {
                        // The patterns for ABPerson in AddressBook.sqlite under HomeDomain must be
                        // in TablePatterns before the base call below uses them.
                        var sqLiteTableSignature = SqLiteTableSignatures.Find("HomeDomain", "AddressBook.sqlite", "ABPerson");
                        TablePatterns = sqLiteTableSignature.TablePatterns;
                    }
                }
            }

            // The name check below reads Recovered after this call returns.
            base.DoRecovery(sqliteDatabaseFileFullPath,ref sender);

            //read again the sqlite
            using (SQLiteConnection mConnection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                // One connection serves every name check and is disposed when the loop finishes.
                mConnection.Open();

                foreach (var contact in Recovered)
                {
                    // Any exception while building or running one contact's check is caught. That
                    // contact is left out of RecoveredFiltered, and the loop moves on to the next
                    // contact.
                    try
                    {
                        using (SQLiteCommand actuallyExistsCommand = new SQLiteCommand(mConnection))
                        {

                            string sql = "SELECT ROWID, First, Last FROM ABPerson where ";
                            // A contact with neither name cannot be matched by name, so it is
                            // skipped and never reaches RecoveredFiltered.
                            if (contact.FirstName == null && contact.LastName == null)
                            {
                                continue;
                            }
                            // A null name becomes IS NULL because '=' never matches NULL in SQL.
                            // For example, FirstName null and LastName "Y" gives "First IS NULL
                            // AND Last=@LAST".
                            if (contact.FirstName == null)
                            {
                                sql += " First IS NULL";
                            }
                            else
                            {
                                sql += " First=@FIRST";
                                actuallyExistsCommand.Parameters.AddWithValue("@FIRST", contact.FirstName);
                            }

                            if (contact.LastName == null)
                            {
                                sql += " AND Last IS NULL";
                            }
                            else
                            {
                                sql += " AND Last=@LAST";
                                actuallyExistsCommand.Parameters.AddWithValue("@LAST", contact.LastName);
                            }

                            actuallyExistsCommand.CommandText = sql;

                            // Prepare runs only after CommandText holds the full query, so the
                            // parameters added above line up with the placeholders in it.
                            actuallyExistsCommand.Prepare();

                            using (SQLiteDataReader actuallyExistsReader = actuallyExistsCommand.ExecuteReader())
                            {
                                // The contact is kept only if no live row has the same first and
                                // last name. A recovered "X"/"Y" is dropped when ABPerson still
                                // has a row with First "X" and Last "Y".
                                if (!actuallyExistsReader.Read())
                                {
                                    RecoveredFiltered.Add(contact);
                                }

                            }
                        }
                    }

                    catch (Exception ex)
                    {

                    }

                }

            }

        }

        /// <summary>
        /// Scans the pattern's mappings for the one whose Column equals columnIndex and sets the
        /// Contact property for its name. Text fields take value.ToString(), and the two date
        /// columns go through the conversion below.
        /// </summary>
        public override void FillModel(Int64 columnIndex, object value, ref Contact contact, Infrastructure.Models.SQLiteSignature.TablePattern tablePattern)
        {
            foreach (Infrastructure.Models.SQLiteSignature.AttributesMapping attributesMapping in tablePattern.AttributesMappings)
            {
                // The first matching mapping with a handled name sets its field and breaks. A
                // matching column with an unlisted name sets nothing, and the scan continues.
                if (attributesMapping.Column == columnIndex)
                {
                    if (attributesMapping.Name.Equals("First"))
                    {
                        contact.FirstName = value.ToString();
                        break;
                    }
                    if (attributesMapping.Name.Equals("Last"))
                    {
                        contact.LastName = value.ToString();
                        break;
                    }

                    if (attributesMapping.Name.Equals("FirstPhonetic"))
                    {
                        contact.FirstPhonetic = value.ToString();
                        break;
                    }

                    if (attributesMapping.Name.Equals("MiddlePhonetic"))
                    {
                        contact.MiddlePhonetic = value.ToString();
                        break;
                    }

                    if (attributesMapping.Name.Equals("LastPhonetic"))
                    {
                        contact.LastPhonetic = value.ToString();
                        break;
                    }
                    if (attributesMapping.Name.Equals("Organization"))
                    {
                        contact.Organization = value.ToString();
                        break;
                    }
                    if (attributesMapping.Name.Equals("Department"))
                    {
                        contact.Department = value.ToString();
                        break;
                    }
                    if (attributesMapping.Name.Equals("Note"))
                    {
                        contact.Note = value.ToString();
                        break;
                    }
                    if (attributesMapping.Name.Equals("Birthday"))
                    {
                        contact.Birthday = value.ToString();
                        break;
                    }
                    if (attributesMapping.Name.Equals("JobTitle"))
                    {
                        contact.JobTitle = value.ToString();
                        break;
                    }

                    if (attributesMapping.Name.Equals("Nickname"))
                    {
                        contact.Nickname = value.ToString();
                        break;
                    }
                    if (attributesMapping.Name.Equals("Prefix"))
                    {
                        contact.Prefix = value.ToString();
                        break;
                    }
                    if (attributesMapping.Name.Equals("Suffix"))
                    {
                        contact.Suffix = value.ToString();
                        break;
                    }

                    //timestamp
                    if (attributesMapping.Name.Equals("CreationDate"))
                    {
                        // Only string, double and int values are converted; a value of any other
                        // type breaks out, leaving CreationDate and OriginalCreationDate
                        // unchanged. The raw number is kept as a double in OriginalCreationDate,
                        // and DateUtils.DoubleToIOSDateTime turns it into a DateTime.
                        try
                        {
                            DateTime? dateTime=null;
                            if (value is string || value is double || value is int)
                            {
                                dateTime = DateUtils.DoubleToIOSDateTime(Convert.ToDouble(value));
                                contact.OriginalCreationDate = Convert.ToDouble(value);
                                // Only a date earlier than the current time gets a display string.
                                // A null result or a future date sets
                                // StringUtils.EmptyStringBlankSpace instead.
                                if (dateTime != null && dateTime.Value < DateTime.Now)
                                {
                                    contact.CreationDate = DateUtils.DateTimeToString(dateTime.Value);

                                }
                                else
                                {
                                    contact.CreationDate = StringUtils.EmptyStringBlankSpace;
                                }

                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            contact.CreationDate = StringUtils.EmptyStringBlankSpace;
                            break;
                        }

                    }

                    //timestamp
                    if (attributesMapping.Name.Equals("ModificationDate"))
                    {
                        // ModificationDate follows the same rules as CreationDate: the raw double
                        // goes to OriginalModificationDate, and only a past date is formatted.
                        try
                        {
                            DateTime? dateTime=null;
                            if (value is string || value is double || value is int)
                            {
                                dateTime = DateUtils.DoubleToIOSDateTime(Convert.ToDouble(value));
                                contact.OriginalModificationDate = Convert.ToDouble(value);
                                if (dateTime != null && dateTime.Value < DateTime.Now)
                                {
                                    contact.ModificationDate = DateUtils.DateTimeToString(dateTime.Value);

                                }
                                else
                                {
                                    contact.ModificationDate = StringUtils.EmptyStringBlankSpace;
                                }

                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            // A failed conversion leaves OriginalModificationDate as it was and
                            // sets only ModificationDate to the blank value.
                            contact.ModificationDate = StringUtils.EmptyStringBlankSpace;
                            break;
                        }

                    }
                    if (attributesMapping.Name.Equals("DisplayName"))
                    {
                        contact.DisplayName = value.ToString();
                        break;
                    }
                    if (attributesMapping.Name.Equals("ImageURI"))
                    {
                        contact.ImageUri = value.ToString();
                        break;
                    }
                    if (attributesMapping.Name.Equals("Guid"))
                    {
                        contact.Guid = value.ToString();
                        break;
                    }

                }
            }
        }
    }
}
