/*
 * Recovers contacts from the ABPersonFullTextSearch_content table of an AddressBook SQLite file
 * and keeps only those no longer present as live rows. DoRecovery first checks that the table can
 * be queried and loads its table patterns from the signature catalogue. It then runs the base
 * recovery into Recovered. Finally it reopens the database and matches each recovered contact by
 * first, last and middle name against the live rows. FillModel maps one column value onto a
 * Contact, splitting the phone, email and address text into list entries.
 */
using System;
using System.ComponentModel;

using Microsoft.Practices.Composite.Events;

using System.Data.SQLite;

using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;

using IPhoneRecovery.Models;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.Util;
using IPhoneRecovery.Models.Contacts;


namespace IPhoneRecovery.ContactsModule.Services
{
    /// <summary>
    /// Contact recovery for the full-text-search content table; TablePatterns is assigned in
    /// DoRecovery before the base recovery is called.
    /// </summary>
    public class ContactSearchsSQLiteRecovery : AbstractSQLiteRecovery<Contact>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            // check the table exits, then use it.
            try
            {
                // Probe pass: opening the database and reading the table confirm the table exists
                // before any recovery work starts.
                using (SQLiteConnection dbCon = new SQLiteConnection(
                    ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
                {
                    dbCon.Open();

                    using (SQLiteCommand cmd = new SQLiteCommand(
                        "SELECT * FROM ABPersonFullTextSearch_content",
                        dbCon))
                    {
                        using (SQLiteDataReader r = cmd.ExecuteReader())
                        {
                            // The signature is looked up by domain, database file name and table
                            // name, and its patterns replace this instance's TablePatterns.
                            SQLiteSignature sqlSignature =
                                SqLiteTableSignatures.Find(
                                "HomeDomain",
                                "AddressBook.sqlite",
                                "ABPersonFullTextSearch_content");
                            this.TablePatterns = sqlSignature.TablePatterns;
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                // Any failure here, such as a missing table, ends the method with nothing
                // recovered and RecoveredFiltered unchanged.
                return;
            }

            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            // A second connection is used for the live-row comparison, after the base pass has
            // filled Recovered.
            using (SQLiteConnection dbCon = new SQLiteConnection(
                ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                dbCon.Open();

                foreach (Contact contact in this.Recovered)
                {
                    // Cancellation is checked once per contact, so contacts already added to
                    // RecoveredFiltered stay there.
                    if (sender.CancellationPending)
                        break;
                    using (SQLiteCommand cmd = new SQLiteCommand(dbCon))
                    {
                        try
                        {
                            // Conditions are appended after "where". For FirstName "Ann" with null
                            // LastName and MiddleName, the text becomes "... where  c0First=@FIRST
                            // AND c1Last IS NULL AND c2Middle IS NULL".
                            string sql = "SELECT c0First, c1Last, c2Middle FROM ABPersonFullTextSearch_content where ";

                            // At least one of FIRST_NAME and LAST_NAME is required to query.
                            if (contact.FirstName == null && contact.LastName == null) continue;

                            // FIRST_NAME could be null. Use "is NULL" instead of "= NULL".
                            if (contact.FirstName == null)
                                sql += " c0First IS NULL";
                            else
                            {
                                sql += " c0First=@FIRST";
                                cmd.Parameters.AddWithValue("@FIRST", contact.FirstName);
                            }

                            if (contact.LastName == null)
                                sql += " AND c1Last IS NULL";
                            else
                            {
                                sql += " AND c1Last=@LAST";
                                cmd.Parameters.AddWithValue("@LAST", contact.LastName);
                            }

                            // MIDDLE_NAME could be NULL. Use "is NULL" instead of "= NULL".
                            if (contact.MiddleName == null)
                                sql += " AND c2Middle IS NULL";
                            else
                            {
                                sql += " AND c2Middle=@MIDDLE";
                                cmd.Parameters.AddWithValue("@MIDDLE", contact.MiddleName);
                            }

                            // Null names are written into the SQL as IS NULL, and other names are
                            // passed as parameters, so only names actually present get a
                            // parameter.
                            cmd.CommandText = sql;
                            cmd.Prepare();
                            using (SQLiteDataReader r = cmd.ExecuteReader())
                            {
                                // A contact is kept only when no live row has the same three name
                                // values; any match means the contact still exists.
                                if (r.Read() == false)
                                {
                                    // Not present in the live table: keep it as a recovered record.
                                    this.RecoveredFiltered.Add(contact);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first mapping whose Column equals columnIndex is applied, because the loop
        /// always breaks after reaching the name checks.
        /// </summary>
        public override void FillModel(long columnIndex, object value, ref Contact contact, SQLiteSignature.TablePattern tablePattern)
        {
            foreach (SQLiteSignature.AttributesMapping am in tablePattern.AttributesMappings)
            {
                if (am.Column != columnIndex)
                    continue;

                if (am.Name.Equals("c0First"))
                    contact.FirstName = value.ToString();
                else if (am.Name.Equals("c1Last"))
                    contact.LastName = value.ToString();
                else if (am.Name.Equals("c2Middle"))
                    contact.MiddleName = value.ToString();
                else if (am.Name.Equals("c15Phone"))
                {
                    contact.C15Phone = value.ToString();
                    // An empty value keeps only the raw field and adds no list entries.
                    if (String.IsNullOrEmpty(contact.C15Phone)) break;
                    // Splitting on single spaces turns "555 123" into two ContactNumbers, "555"
                    // and "123". Consecutive spaces produce empty entries.
                    string[] splitC15Phone = contact.C15Phone.Split(' ');
                    for (int i = 0; i < splitC15Phone.Length; i++)
                    {
                        contact.ContactNumbers.Add(new ContactNumber() { Label = "Other Phone", Number = splitC15Phone[i] });
                    }
                }
                else if (am.Name.Equals("c16Email"))
                {
                    contact.C16Email = value.ToString();
                    if (String.IsNullOrEmpty(contact.C16Email)) break;
                    string[] splitC16Email = contact.C16Email.Split(' ');
                    for (int i = 0; i < splitC16Email.Length; i++)
                    {
                        contact.ContactEmailAddresses.Add(new ContactEmailAddress() { Label = "Other Email", Email = splitC16Email[i] });
                    }
                }
                else if (am.Name.Equals("c17Address"))
                {
                    contact.C17Address = value.ToString();
                    if (String.IsNullOrEmpty(contact.C17Address)) break;
                    // Every space-separated word becomes a separate address, so "1 Main St" yields
                    // three ContactAddress items with the streets "1", "Main" and "St".
                    string[] splitAc17Address = contact.C17Address.Split(' ');
                    for (int i = 0; i < splitAc17Address.Length; i++)
                    {
                        contact.ContactAddresses.Add(new ContactAddress() { Street = splitAc17Address[i] });
                    }
                }
                // Reached for any mapped column, including names the chain does not handle, so
                // later mappings are never examined.
                break;
            }
        }
    }
}
