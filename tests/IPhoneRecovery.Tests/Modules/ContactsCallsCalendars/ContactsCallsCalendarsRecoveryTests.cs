/*
 * Checks the contact, call history, calendar and contact search carvers against small databases
 * written with secure delete off, so deleted rows stay behind as bytes in the file. Most tests
 * first assert that the module service, created without running its constructor, resolves the same
 * hashed backup file name the base class wrote. Each test then runs carvers and expects only
 * deleted rows in RecoveredFiltered, while Recovered may also hold copies of live rows.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using IPhoneRecovery.CalendarsModule.Services;
using IPhoneRecovery.CallHistoryModule.Services;
using IPhoneRecovery.ContactsModule.Services;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Models;
using Xunit;

namespace IPhoneRecovery.Tests.Modules.ContactsCallsCalendars
{
    /// <summary>
    /// Each test builds a backup folder holding one module database under its backup name, reaches
    /// it through the module service's own path (the WPF-free part of the service; its constructor
    /// builds images) and runs the module's carvers on rows the test deleted.
    /// </summary>
    public class ContactsCallsCalendarsRecoveryTests : BackupFolderTests
    {
        /// <summary>
        /// Builds placeholder column names so a table reaches the width the carver reads.
        /// Columns(9, 38) gives ", c9" through ", c38", which is 30 names, making 39 columns after
        /// the 9 named ones.
        /// </summary>
        private static string Columns(int from, int to)
        {
            return string.Concat(Enumerable.Range(from, to - from + 1).Select(i => ", c" + i));
        }

        [Fact]
        public void ContactsCarversKeepDeletedPersonAndPhoneAndJoinItsGuidToItsRowId()
        {
            // Only Bob's row takes its guid from values; the base class adds @guid as a parameter
            // only to the statement that contains it.
            const string guid = "0A1B2C3D-4E5F-6071-8293-A4B5C6D7E8F9";
            values["@guid"] = guid;
            string path = Database("HomeDomain-Library/AddressBook/AddressBook.sqlitedb",
                "CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, First TEXT, Last TEXT, Middle TEXT, FirstPhonetic TEXT, MiddlePhonetic TEXT, LastPhonetic TEXT, " +
                "Organization TEXT, Department TEXT, Note TEXT, Kind INTEGER, Birthday TEXT, JobTitle TEXT, Nickname TEXT, Prefix TEXT, Suffix TEXT, FirstSort TEXT, LastSort TEXT, " +
                "CreationDate INTEGER, ModificationDate INTEGER, CompositeNameFallback TEXT, ExternalIdentifier TEXT, ExternalModificationTag TEXT, ExternalUUID TEXT, StoreID INTEGER, DisplayName TEXT, " +
                "ExternalRepresentation BLOB, FirstSortSection TEXT, LastSortSection TEXT, FirstSortLanguageIndex INTEGER, LastSortLanguageIndex INTEGER, PersonLink INTEGER, ImageURI TEXT, IsPreferredName INTEGER, guid TEXT)",
                "CREATE INDEX ABPerson_guid ON ABPerson(guid)",
                "CREATE TABLE ABMultiValue (UID INTEGER PRIMARY KEY, record_id INTEGER, property INTEGER, identifier INTEGER, label INTEGER, value TEXT, guid TEXT)",
                "INSERT INTO ABPerson (First, Last, JobTitle, CreationDate, guid) VALUES ('Ann', 'Live', 'Pilot', 400000000, 'AAAAAAAA-0000-0000-0000-000000000000')",
                "INSERT INTO ABMultiValue (record_id, property, identifier, label, value) VALUES (1, 3, 0, 1, '555-0100')",
                "INSERT INTO ABPerson (First, Last, JobTitle, Birthday, CreationDate, guid) VALUES ('Bob', 'Gone', 'Chef', '1980-01-01', 400000000, @guid)",
                "INSERT INTO ABMultiValue (record_id, property, identifier, label, value) VALUES (2, 3, 0, 1, '555-0199')",
                "INSERT INTO ABPerson (First, Last, CreationDate, guid) VALUES ('Cid', 'Later', 400000000, 'CCCCCCCC-0000-0000-0000-000000000000')",
                "DELETE FROM ABPerson WHERE ROWID = 2",
                "DELETE FROM ABMultiValue WHERE record_id = 2");

            // The service is left uninitialized, so only ConnectionString's path logic runs, and
            // it must arrive at the same SHA1 file name that Database wrote.
            var service = Service<ContactsService>();
            var device = Device();
            Assert.Equal("data source=" + path, service.ConnectionString(ref device));

            var contacts = new ContactsSQLiteRecovery();
            contacts.DoRecovery(path, ref worker);
            // Ann and Cid are live, so the filtered list holds just the deleted Bob, with every
            // column his INSERT filled and Recovered set.
            var bob = Assert.Single(contacts.RecoveredFiltered);
            Assert.Equal(("Bob", "Gone", "Chef", "1980-01-01", guid), (bob.FirstName, bob.LastName, bob.JobTitle, bob.Birthday, bob.Guid));
            Assert.True(bob.Recovered);

            var multiValues = new ContactsABMultiValueSQLiteRecovery();
            multiValues.DoRecovery(path, ref worker);
            // Ann's live phone (record 1) is left out; the deleted phone keeps record_id 2 and
            // property 3 as integers.
            var phone = Assert.Single(multiValues.RecoveredFiltered);
            Assert.Equal(("555-0199", 2L, 3L), (phone.Value, phone.RecordId, phone.Property));

            // The GUID index entries tie each person's GUID to its row id, the deleted one included:
            // Cid was added after Bob, so Bob's freed index cell lost its first 4 bytes.
            var connections = new ContactABPersonAndMultiValueConnectionSQLiteRecovery();
            // The GUID-to-row pairing is looked up in Recovered, the unfiltered list.
            connections.DoRecovery(path, ref worker);
            Assert.Contains(connections.Recovered, c => c.Guid == guid && c.RecordId == 2);
        }

        [Fact]
        public void CallCarversReportDeletedCallsButNotOldCopiesOfLiveOnes()
        {
            // The first row is rewritten with a longer country code: its old copy stays in free
            // space with the same address, raw date and duration as the live row.
            string oldPath = Database("WirelessDomain-Library/CallHistory/call_history.db",
                "CREATE TABLE call (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER, name TEXT, country_code TEXT, network_code TEXT, read INTEGER)",
                "INSERT INTO call (address, date, duration, flags, id, country_code, network_code, read) VALUES ('5550100', 1400000000, 65, 5, -1, 'us', '310', 1)",
                "INSERT INTO call (address, date, duration, flags, id, country_code, network_code, read) VALUES ('5550150', 1400000200, 40, 5, -1, 'us', '310', 1)",
                "INSERT INTO call (address, date, duration, flags, id, country_code, network_code, read) VALUES ('5550199', 1400000500, 12, 4, -1, 'us', '310', 1)",
                "UPDATE call SET country_code = 'united states' WHERE ROWID = 1",
                "DELETE FROM call WHERE ROWID = 3");
            // The iOS 8 store repeats the same history: one live row rewritten, a second left live
            // and a third deleted, here with REAL dates and durations.
            string newPath = Database("HomeDomain-Library/CallHistoryDB/CallHistory.storedata",
                "CREATE TABLE ZCALLRECORD (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZANSWERED INTEGER, ZCALLTYPE INTEGER, ZDISCONNECTED_CAUSE INTEGER, ZFACE_TIME_DATA INTEGER, " +
                "ZNUMBER_AVAILABILITY INTEGER, ZORIGINATED INTEGER, ZREAD INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZADDRESS VARCHAR, ZDEVICE_ID VARCHAR, ZISO_COUNTRY_CODE VARCHAR, ZNAME VARCHAR, ZUNIQUE_ID VARCHAR)",
                "INSERT INTO ZCALLRECORD (ZCALLTYPE, ZORIGINATED, ZDATE, ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE) VALUES (1, 1, 420000000.25, 12.0, '5550100', 'us')",
                "INSERT INTO ZCALLRECORD (ZCALLTYPE, ZORIGINATED, ZDATE, ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE) VALUES (1, 1, 420000300.0, 5.2, '5550150', 'us')",
                "INSERT INTO ZCALLRECORD (ZCALLTYPE, ZORIGINATED, ZDATE, ZDURATION, ZADDRESS, ZISO_COUNTRY_CODE) VALUES (1, 0, 420000900.5, 30.0, '5550177', 'us')",
                "UPDATE ZCALLRECORD SET ZISO_COUNTRY_CODE = 'united states' WHERE Z_PK = 1",
                "DELETE FROM ZCALLRECORD WHERE Z_PK = 3");

            var service = Service<CallHistoryService>();
            var device = Device();
            // Each schema has its own path method, and both must name the files the base class
            // hashed from these domain paths.
            Assert.Equal(oldPath, service.ConnectionFileFullPathIOS567(ref device));
            Assert.Equal(newPath, service.ConnectionFileFullPathIOS8(ref device));

            var calls = new CallHistorySQLiteRecovery();
            calls.DoRecovery(oldPath, ref worker);
            // Recovered still carries a copy for the live 5550100 row. RecoveredFiltered holds
            // only the deleted call, so the stale copy left by the UPDATE is screened out of it.
            Assert.Contains(calls.Recovered, c => c.Address == "5550100");
            var deleted = Assert.Single(calls.RecoveredFiltered);
            // Flags 4 with 12 seconds gives "Incoming", the same rule the model test pins, and the
            // raw date comes back as a double.
            Assert.Equal(("5550199", 1400000500d, 12L, "Incoming"), (deleted.Address, deleted.OriginalDate, deleted.Duration, deleted.FlagStatus));

            var iosCalls = new CallHistoryIOS8SQLiteRecovery();
            iosCalls.DoRecovery(newPath, ref worker);
            Assert.Contains(iosCalls.Recovered, c => c.Address == "5550100");
            deleted = Assert.Single(iosCalls.RecoveredFiltered);
            // ZORIGINATED 0 gives "Incoming", the fractional date 420000900.5 is kept, and the
            // 30.0 duration becomes 30.
            Assert.Equal(("5550177", 420000900.5, 30L, "Incoming"), (deleted.Address, deleted.OriginalDate, deleted.Duration, deleted.FlagStatus));
        }

        [Fact]
        public void AppointmentCarverFindsNothingUntilAnAppointmentIsDeleted()
        {
            // iOS 5+ CalendarItem: 39 columns, only the named ones are filled.
            string path = Database("HomeDomain-Library/Calendar/Calendar.sqlitedb",
                "CREATE TABLE CalendarItem (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, summary TEXT, location_id INTEGER, description TEXT, start_date REAL, start_tz TEXT, end_date REAL, all_day INTEGER, calendar_id INTEGER" + Columns(9, 38) + ")",
                "INSERT INTO CalendarItem (summary, start_date, start_tz, end_date, all_day, calendar_id) VALUES ('Standup', 420000000, 'Europe/Paris', 420001800, 0, 1)",
                "INSERT INTO CalendarItem (summary, description, start_date, start_tz, end_date, all_day, calendar_id) VALUES ('Dentist', 'Check-up', 420086400, 'Europe/Paris', 420090000, 0, 1)");

            var service = Service<CalendarsService>();
            var device = Device();
            Assert.Equal("data source=" + path, service.ConnectionString(device));

            var appointments = new AppointmentsSQLiteRecovery();
            appointments.DoRecovery(path, ref worker);
            // Both rows are still live, so nothing may be reported yet.
            Assert.Empty(appointments.RecoveredFiltered);

            using (var connection = new SQLiteConnection("data source=" + path))
            {
                connection.Open();
                // In SQLite, secure_delete is a per-connection setting, so it is set again here.
                // With it on, the freed row would be overwritten with zeros and the second run
                // would have nothing to find.
                new SQLiteCommand("PRAGMA secure_delete=OFF; DELETE FROM CalendarItem WHERE summary = 'Dentist'", connection).ExecuteNonQuery();
            }

            // The same carver instance runs again on the changed file.
            appointments.DoRecovery(path, ref worker);
            var dentist = Assert.Single(appointments.RecoveredFiltered);
            // The start date is also kept as the raw stored number in text form.
            Assert.Equal(("Dentist", "Check-up", "420086400"), (dentist.Summary, dentist.Description, dentist.OriginalStartDate));
            // End 420090000 minus start 420086400 is 3600 seconds, so EndTime falls one hour after
            // StartTime.
            Assert.Equal(dentist.StartTime.Value.AddHours(1), dentist.EndTime);
        }

        [Fact]
        public void SearchIndexCarverStopsQuietlyWhenTheFileIsNotADatabase()
        {
            // The file only needs a name in the backup folder; its contents are plain text.
            string path = Path.Combine(backup, "31bb7ba8914766d4ba40d6dfb6113c8b614be442");
            File.WriteAllText(path, "not a database, just text long enough to fill a page header...........");

            var search = new ContactSearchsSQLiteRecovery();
            // DoRecovery must return without throwing and leave both lists empty.
            search.DoRecovery(path, ref worker);
            Assert.Empty(search.Recovered);
            Assert.Empty(search.RecoveredFiltered);
        }
    }
}
