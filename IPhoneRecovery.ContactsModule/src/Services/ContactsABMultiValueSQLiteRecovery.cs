/*
 * Recovers ABMultiValue records from AddressBook.sqlite and keeps only those that no longer match
 * a row in the live table. DoRecovery loads the table's signature patterns into TablePatterns and
 * runs the base recovery. It then reopens the database and, for each item in Recovered, queries
 * for a row with the same record_id, property, identifier and value. Items with no such row are
 * added to RecoveredFiltered. FillModel writes one column value onto the model property named by
 * the pattern's attribute mapping.
 */
using System;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Infrastructure.Services;
using System.Data.SQLite;

namespace IPhoneRecovery.ContactsModule.Services
{
    public class ContactsABMultiValueSQLiteRecovery:AbstractSQLiteRecovery<ContactABMultiValue>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath,ref System.ComponentModel.BackgroundWorker sender)
        {


                // The signature is looked up by domain, database file name and table name. Its
                // patterns are assigned before the base call so the base run works against this
                // table.
                var sqLiteTableSignature = SqLiteTableSignatures.Find("HomeDomain", "AddressBook.sqlite", "ABMultiValue");
                 TablePatterns = sqLiteTableSignature.TablePatterns;
            


            // The loop below reads Recovered after this call returns, so the check runs on
            // whatever the base run collected.
            base.DoRecovery(sqliteDatabaseFileFullPath,ref sender);


            //read again the sqlite
            using (SQLiteConnection mConnection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                // One connection serves every existence check and is disposed by the using block
                // once the loop ends.
                mConnection.Open();

                foreach (var contactABMultiValue in  Recovered)
                {

                        // A new command for each item keeps that item's four parameters apart from
                        // the previous item's.
                        using (SQLiteCommand actuallyExistsCommand = new SQLiteCommand(mConnection))
                        {

                            // Label and guid are not part of the match. A live row with the same
                            // record_id, property, identifier and value counts as existing even if
                            // its label or guid differ.
                            string sql = "SELECT record_id, property, identifier, value, guid Last FROM ABMultiValue where ";
                      
                                sql += " record_id=@RECORD_ID AND";
                                actuallyExistsCommand.Parameters.AddWithValue("@RECORD_ID", contactABMultiValue.RecordId);
                      
                                sql += " property=@PROPERTY AND";
                                actuallyExistsCommand.Parameters.AddWithValue("@PROPERTY", contactABMultiValue.Property);
                   
                                sql += " identifier=@IDENTIFIER AND";
                                actuallyExistsCommand.Parameters.AddWithValue("@IDENTIFIER", contactABMultiValue.Identifier);
                 

                                sql += " value=@VALUE";
                                actuallyExistsCommand.Parameters.AddWithValue("@VALUE", contactABMultiValue.Value);
                       
                               

                            actuallyExistsCommand.CommandText = sql;

                            actuallyExistsCommand.Prepare();

                            using (SQLiteDataReader actuallyExistsReader = actuallyExistsCommand.ExecuteReader())
                            {
                                // An item is kept only when the query returns no row. For example,
                                // a recovered item with record_id 5 is dropped if a live row has
                                // record_id 5 and the same property, identifier and value.
                                if (!actuallyExistsReader.Read())
                                {
                                    RecoveredFiltered.Add(contactABMultiValue);
                                }

                            }
                        }
    

                }
                
            }
         
                }

        /// <summary>
        /// Scans the mappings for the column, then sets RecordId, Property, Identifier and Label
        /// through Convert.ToInt64 and sets Value and Guid through ToString.
        /// </summary>
        public override void FillModel(Int64 columnIndex,object value, ref ContactABMultiValue contactABMultiValue, Infrastructure.Models.SQLiteSignature.TablePattern tablePattern)
        {
            foreach (Infrastructure.Models.SQLiteSignature.AttributesMapping attributesMapping in tablePattern.AttributesMappings)
            {
                // If a mapping has a matching column but a name not listed below, nothing is set
                // and the scan goes on, so a later mapping for the same column can still apply.
                if (attributesMapping.Column == columnIndex)
                {
                    if (attributesMapping.Name.Equals("RecordId"))
                    {
                        contactABMultiValue.RecordId = System.Convert.ToInt64(value);
                        break;
                    }
                    if (attributesMapping.Name.Equals("Property"))
                    {
                        contactABMultiValue.Property = System.Convert.ToInt64(value);
                        break;
                    }

                    if (attributesMapping.Name.Equals("Identifier"))
                    {
                        contactABMultiValue.Identifier = System.Convert.ToInt64(value);
                        break;
                    }

                    if (attributesMapping.Name.Equals("Label"))
                    {
                        contactABMultiValue.Label = System.Convert.ToInt64(value);
                        break;
                    }

                    if (attributesMapping.Name.Equals("Value"))
                    {
                        contactABMultiValue.Value = value.ToString();
                        break;
                    }
   
                    if (attributesMapping.Name.Equals("Guid"))
                    {
                        contactABMultiValue.Guid = value.ToString();
                        break;
                    }

                }
            }
        }

    }
}
