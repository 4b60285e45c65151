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
        private const string CallTable = "CREATE TABLE call (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER, name TEXT, country_code TEXT, network_code TEXT, read INTEGER, assisted INTEGER, face_time_data BLOB, originalAddress TEXT)";

        private readonly string folder = Directory.CreateTempSubdirectory("engine").FullName;
        private BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true };

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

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

        private class CallRecovery : AbstractSQLiteRecovery<Row>
        {
            public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
            {
                TablePatterns = SqLiteTableSignatures.Find("HomeDomain", "call_history.db", "call").TablePatterns;
                base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);
            }

            public override void FillModel(long columnIndex, object value, ref Row item, SQLiteSignature.TablePattern tablePattern)
            {
                item.Columns[columnIndex] = value;
            }
        }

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

        private static string Calls(int count, string address)
        {
            return "BEGIN;" + string.Concat(Enumerable.Range(1, count).Select(i =>
                $"INSERT INTO call (address, date, duration, flags, id, country_code, read, face_time_data) VALUES ('{address}{i}', {1400000000 + i}, {(i % 2 == 0 ? "5000000000" : "12.5")}, 4, -1, 'us', 1, x'0102');")) + "COMMIT";
        }

        private List<Row> Carve(string path)
        {
            var recovery = new CallRecovery();
            recovery.DoRecovery(path, ref worker);
            return recovery.Recovered;
        }

        [Fact]
        public void DeletedCallsComeBackFromFreeblocksUnallocatedSpaceAndFreelistPagesWithTheirValues()
        {
            string address = new string('5', 200);
            string path = Database(CallTable, Calls(64, address), "DELETE FROM call WHERE ROWID IN (3, 4, 64) OR ROWID BETWEEN 33 AND 48");

            List<Row> found = Carve(path);

            foreach (int i in new[] { 3, 4, 64 }.Concat(Enumerable.Range(33, 16)))
            {
                Row call = found.FirstOrDefault(r => (string)r[1] == address + i);
                Assert.True(call != null, "missing " + i + " in file " + System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(path)).Contains(address + i) + " freelist " + File.ReadAllBytes(path)[39]);
                Assert.Equal(1400000000 + i, Assert.IsType<int>(call[2]));
                Assert.Equal(i % 2 == 0 ? 5000000000L : (object)12.5, call[3]);
                Assert.Equal(new byte[] { 1, 2 }, call[11]);
                Assert.Null(call[6]);
            }

            // 64 was the last cell of its page: its space is merely unallocated, rowid and all.
            Assert.Contains(found, r => (string)r[1] == address + 64 && r.RowId == 64);
            Assert.DoesNotContain(found, r => (string)r[1] == address + 5);
        }

        [Fact]
        public void SmallUtf16RecordsUnderFreeblockHeadersAreFoundWithoutTheirRowId()
        {
            string path = Database("PRAGMA encoding='UTF-16le'", CallTable, Calls(20, "Zoë "), "DELETE FROM call WHERE ROWID IN (7, 12, 13)");

            List<Row> found = Carve(path);

            Assert.Equal(new[] { "Zoë 7", "Zoë 12", "Zoë 13" }.OrderBy(a => a), found.Select(r => (string)r[1]).OrderBy(a => a));
            Assert.All(found, r => Assert.Equal(0, r.RowId));
        }

        [Fact]
        public void FullSearchFindsEveryGuidIndexCellOnceDespiteCopiesLeftBySplitsAndStopsWhenCancelled()
        {
            var guids = Enumerable.Range(1, 150).Select(i => Guid.NewGuid().ToString().ToUpperInvariant()).ToList();
            string path = Database("CREATE TABLE ABPerson (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, First TEXT, guid TEXT)",
                "CREATE UNIQUE INDEX ABPerson_guid ON ABPerson(guid)",
                "BEGIN;" + string.Concat(guids.Select((g, i) => $"INSERT INTO ABPerson (ROWID, First, guid) VALUES ({i + 1}, 'x', '{g}');")) + "COMMIT");
            var recovery = new GuidIndexRecovery();

            recovery.DoRecovery(path, ref worker);

            Assert.Equal(guids.Select((g, i) => (g, i + 1L)).OrderBy(c => c.g), recovery.Recovered.Select(c => (c.Guid, c.RecordId)).OrderBy(c => c.Guid));
            Assert.All(recovery.Recovered, c => Assert.True(c.Recovered));

            worker.CancelAsync();
            recovery.DoRecovery(path, ref worker);
            Assert.Empty(recovery.Recovered);
        }
    }
}
