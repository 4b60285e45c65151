/*
 * Recovers rows of the ABPersonAndMultiValueConnection table in AddressBook.sqlite. DoRecovery
 * loads that table's signature patterns into TablePatterns and then passes the file to the base
 * recovery. FillModel copies one column value onto the model's RecordId or Guid, chosen through
 * the pattern's attribute mappings.
 */
using System;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Infrastructure.Services;
using System.Data.SQLite;

namespace IPhoneRecovery.ContactsModule.Services
{
    /// <summary>
    /// Uses the full-search base recovery with the GUID index finder and keeps its results without
    /// a live-table check.
    /// </summary>
    public class ContactABPersonAndMultiValueConnectionSQLiteRecovery:AbstractSQLiteRecoveryContactABPersonAndMultiValueConnection<ContactABPersonAndMultiValueConnection>
    {
        public override void DoRecovery(string sqliteDatabaseFileFullPath,ref System.ComponentModel.BackgroundWorker sender)
        {


                var sqLiteTableSignature = SqLiteTableSignatures.Find("HomeDomain", "AddressBook.sqlite", "ABPersonAndMultiValueConnection");
                 // Assigned before the base call so that the base run works with this table's
                 // patterns.
                 TablePatterns = sqLiteTableSignature.TablePatterns;
            


            base.DoRecovery(sqliteDatabaseFileFullPath,ref sender);


          

         
                }

        public override void FillModel(Int64 columnIndex,object value, ref ContactABPersonAndMultiValueConnection contactABMultiValue, Infrastructure.Models.SQLiteSignature.TablePattern tablePattern)
        {
            foreach (Infrastructure.Models.SQLiteSignature.AttributesMapping attributesMapping in tablePattern.AttributesMappings)
            {
                // Only mappings whose Column equals columnIndex apply; the first one named
                // RecordId or Guid sets its property, and the break ends the scan.
                if (attributesMapping.Column == columnIndex)
                {
                    if (attributesMapping.Name.Equals("RecordId"))
                    {
                        // Convert.ToInt64 also parses numeric text, so "12" gives 12.
                        contactABMultiValue.RecordId = System.Convert.ToInt64(value);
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
