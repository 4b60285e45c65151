using System;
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

        /// <summary>Creates the file named SHA1(domain-path), as iTunes stores it, and runs the SQL.</summary>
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
                        command.ExecuteNonQuery();
                    }
                }
            }

            return path;
        }
    }
}
