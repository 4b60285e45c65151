using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Models;

namespace IPhoneRecovery.Tests.Modules
{
    /// <summary>
    /// A backup folder per test, module services reached without their constructors (they build
    /// images), and databases stored under their backup names.
    /// </summary>
    public abstract class BackupFolderTests : IDisposable
    {
        protected readonly string backup = Directory.CreateTempSubdirectory("backup").FullName;
        protected BackgroundWorker worker = new BackgroundWorker();

        /// <summary>Values for the @names that the SQL given to Database uses.</summary>
        protected readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            Directory.Delete(backup, true);
        }

        protected IDeviceInfo Device()
        {
            return new DeviceInfo { BackupLocation = backup };
        }

        protected static T Service<T>()
        {
            return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        }

        /// <summary>Creates the file named SHA1(domain-path), as iTunes stores it, and runs the SQL with its values.</summary>
        protected string Database(string domainPath, params string[] sql)
        {
            string name = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(domainPath))).ToLowerInvariant();
            string path = Path.Combine(backup, name);
            using (var connection = new SQLiteConnection("data source=" + path))
            {
                connection.Open();
                foreach (string statement in new[] { "PRAGMA secure_delete=OFF" }.Concat(sql))
                {
                    using (var command = new SQLiteCommand(statement, connection))
                    {
                        foreach (var value in values.Where(v => statement.Contains(v.Key)))
                            command.Parameters.AddWithValue(value.Key, value.Value);
                        command.ExecuteNonQuery();
                    }
                }
            }

            return path;
        }
    }
}
