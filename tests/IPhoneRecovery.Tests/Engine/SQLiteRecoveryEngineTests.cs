/*
 * Builds small SQLite databases in a temporary folder, inserts rows and deletes some of them. The
 * tests then run recovery subclasses that take their table patterns from SqLiteTableSignatures and
 * hand each carved value to FillModel. One path covers the call table, carved from freed pages and
 * freeblocks. The other covers the ABPerson guid index, searched cell by cell. Every database runs
 * with secure_delete off so deleted content stays in the file. Dispose clears the connection pools
 * before removing the folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.Contacts;
using Xunit;

namespace IPhoneRecovery.Tests.Engine
{
    /// <summary>
    /// The carving engine on databases the tests build and delete rows from, with the signatures
    /// shipped in the Infrastructure assembly: the call table through the free-space search, the
    /// ABPerson guid index through the 012 full-search finder.
    /// </summary>
    public class SQLiteRecoveryEngineTests : IDisposable
    {
        /// <summary>
        /// Tests read values by column index counted from ROWID as 0. Address is 1, date 2,
        /// duration 3, name 6 and face_time_data 11, so the column order here must not change.
        /// </summary>
        private const string CallTable = "CREATE TABLE call (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER, name TEXT, country_code TEXT, network_code TEXT, read INTEGER, assisted INTEGER, face_time_data BLOB, originalAddress TEXT)";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and its own
        /// uncancelled worker.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("engine").FullName;
        /// <summary>
        /// Shared with every DoRecovery call in a test; the last test cancels it to check that
        /// carving stops.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true };

        public void Dispose()
        {
            // Pooled connections can keep the database files open, which would make the folder
            // delete fail.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Recovered row that stores each value under its column index. The indexer returns null
        /// for columns FillModel never filled, so a test can tell a NULL column from an empty value
        /// by checking Columns directly.
        /// </summary>
        private class Row : IRecoveryObject
        {
            public readonly Dictionary<long, object> Columns = new Dictionary<long, object>();

            public long RowId { get; set; }

            public bool Recovered { get; set; }

            public object this[long column] => Columns.TryGetValue(column, out object value) ? value : null;

            public bool IsEqual(IRecoveryObject recoveryObject)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the call table patterns from the shipped signatures, then hands off to the base
        /// carving.
        /// </summary>
        private class CallRecovery : AbstractSQLiteRecovery<Row>
        {
            public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
            {
                TablePatterns = SqLiteTableSignatures.Find("HomeDomain", "call_history.db", "call").TablePatterns;
                base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);
            }

            /// <summary>
            /// Stores the value exactly as boxed by the engine, so assertions see the engine's own
            /// types, such as Double or Int64.
            /// </summary>
            public override void FillModel(long columnIndex, object value, ref Row item, SQLiteSignature.TablePattern tablePattern)
            {
                item.Columns[columnIndex] = value;
            }
        }

        /// <summary>
        /// Recovery over the ABPerson guid index. Its FillModel matches the pattern's attribute
        /// mappings by column and copies only the Guid and RecordId values. The casts require the
        /// engine to box them as string and int.
        /// </summary>
        private class GuidIndexRecovery : AbstractSQLiteRecoveryContactABPersonAndMultiValueConnection<ContactABPersonAndMultiValueConnection>
        {
            public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
            {
                TablePatterns = SqLiteTableSignatures.Find("HomeDomain", "AddressBook.sqlite", "ABPersonAndMultiValueConnection").TablePatterns;
                base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);
            }

            public override void FillModel(long columnIndex, object value, ref ContactABPersonAndMultiValueConnection item, SQLiteSignature.TablePattern tablePattern)
            {
                foreach (var mapping in tablePattern.AttributesMappings.Where(m => m.Column == columnIndex))
                {
                    if (mapping.Name == "Guid") item.Guid = (string)value;
                    if (mapping.Name == "RecordId") item.RecordId = (int)value;
                }
            }
        }

        /// <summary>
        /// Runs the statements on a fresh, uniquely named file. The connection is disposed before
        /// the path is returned, so the file is closed when carving starts.
        /// </summary>
        private string Database(params string[] sql)
        {
            string path = Path.Combine(folder, Guid.NewGuid() + ".db");
            using (var connection = new SQLiteConnection("data source=" + path))
            {
                connection.Open();
                foreach (string statement in new[] { "PRAGMA secure_delete=OFF" }.Concat(sql))
                {
                    using (var command = new SQLiteCommand(statement, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }

            return path;
        }

        /// <summary>
        /// One transaction inserting count rows. Row i gets the address followed by i and the date
        /// 1400000000 + i. Its duration is 5000000000 for even i and 12.5 for odd i. For example,
        /// row 2 gets date 1400000002 and duration 5000000000. Name, network_code, assisted and
        /// originalAddress are left NULL.
        /// </summary>
        private static string Calls(int count, string address)
        {
            return "BEGIN;" + string.Concat(Enumerable.Range(1, count).Select(i =>
                $"INSERT INTO call (address, date, duration, flags, id, country_code, read, face_time_data) VALUES ('{address}{i}', {1400000000 + i}, {(i % 2 == 0 ? "5000000000" : "12.5")}, 4, -1, 'us', 1, x'0102');")) + "COMMIT";
        }

        /// <summary>
        /// Runs the call recovery with the shared worker and returns the rows it collected.
        /// </summary>
        private List<Row> Carve(string path)
        {
            var recovery = new CallRecovery();
            recovery.DoRecovery(path, ref worker);
            return recovery.Recovered;
        }

        [Fact]
        public void EveryCallOfAClearedTableComesBackFromTheFreePagesWithItsRowIdAndValues()
        {
            // A 200-character address makes each record large, so 64 rows span several pages, and
            // clearing the table leaves whole pages free.
            string address = new string('5', 200);
            string path = Database(CallTable, Calls(64, address), "DELETE FROM call");

            List<Row> found = Carve(path);

            // Boxing as FillModel unboxes it: Double (32-bit), Int64 (48-bit), Double, String; NULL never passed.
            foreach (int i in Enumerable.Range(1, 64))
            {
                Assert.Contains(found, r => r.RowId == i && (string)r[1] == address + i && Equals(r[2], 1400000000d + i)
                    && Equals(r[3], i % 2 == 0 ? 5000000000L : (object)12.5) && !r.Columns.ContainsKey(6));
            }

            // The BLOB comes back as the byte array inserted as x'0102'.
            Assert.Equal(new byte[] { 1, 2 }, found.First(r => r.RowId == 40)[11]);
        }

        [Fact]
        public void SmallUtf16RecordsUnderFreeblockHeadersAreFoundWithoutTheirRowId()
        {
            // Short UTF-16 rows stay on a single page. Deleting rows 7, 12 and 13 turns their
            // cells into freeblocks, whose header overwrites the start of the cell where the rowid
            // lies. The ë checks that non-ASCII text decodes in this encoding.
            string path = Database("PRAGMA encoding='UTF-16le'", CallTable, Calls(20, "Zoë "), "DELETE FROM call WHERE ROWID IN (7, 12, 13)");

            List<Row> found = Carve(path);

            Assert.Equal(new[] { "Zoë 7", "Zoë 12", "Zoë 13" }.OrderBy(a => a), found.Select(r => (string)r[1]).OrderBy(a => a));
            // With the rowid overwritten, every carved row reports RowId 0.
            Assert.All(found, r => Assert.Equal(0, r.RowId));
        }

        [Fact]
        public void FullSearchFindsEveryGuidIndexCellOnceDespiteCopiesLeftBySplitsAndStopsWhenCancelled()
        {
            var guids = Enumerable.Range(1, 150).Select(i => Guid.NewGuid().ToString().ToUpperInvariant()).ToList();
            // Inserting 150 rows into a unique index forces B-tree page splits, which can leave
            // stale copies of index cells in the file.
            string path = Database("CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, First TEXT, guid TEXT)",
                "CREATE UNIQUE INDEX ABPerson_guid ON ABPerson(guid)",
                "BEGIN;" + string.Concat(guids.Select((g, i) => $"INSERT INTO ABPerson (ROWID, First, guid) VALUES ({i + 1}, 'x', '{g}');")) + "COMMIT");
            var recovery = new GuidIndexRecovery();

            recovery.DoRecovery(path, ref worker);

            // Each guid must appear exactly once, paired with its own rowid as RecordId, despite
            // those copies.
            Assert.All(guids, (guid, i) => Assert.Single(recovery.Recovered, c => c.Guid == guid && c.RecordId == i + 1));
            Assert.All(recovery.Recovered, c => Assert.True(c.Recovered));

            worker.CancelAsync();
            // With the worker cancelled, the second run must end with an empty list, so results
            // from the first run are not carried over.
            recovery.DoRecovery(path, ref worker);
            Assert.Empty(recovery.Recovered);
        }
    }
}
