/*
 * Keeps a local SQLite file of encrypted device records and API user credentials, with methods to
 * create the schema, store and assign devices, count assigned devices, and save and look up API
 * users with their OAuth2 tokens. init reads the file path from the application configuration,
 * builds the connection string and creates or upgrades the schema; the other methods depend on
 * that, because connectionString stays empty until init runs. Each public method opens its own
 * connection, runs one or a few statements, closes it, and does all of this under the single
 * lockObject. Values go through CryptorEngine.Encrypt before they are written and through Decrypt
 * after they are read, and lookups compare encrypted values. Most methods log a failure and return
 * false, null, 0 or the previous device list instead of throwing.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Models;
using IPhoneRecovery.Util;
using log4net;
using IPhoneRecovery.Infrastructure.ExportServer;

// ReSharper disable once CheckNamespace
namespace IPhoneRecovery.Infrastructure.Services
{    
    /// <summary>
    /// Device and API user store backed by one SQLite file, with every database access serialized
    /// on lockObject.
    /// </summary>
    public class DeviceManager : IDeviceManager
    {
        #region fields
        ILoggerFacade logger;
        IApplicationConfigurationLoader applicationConfigurationLoader;
        IApplicationSettings applicationSettings;
        /// <summary>
        /// Stays empty until init runs, so calling any query method before init opens a connection
        /// with no data source.
        /// </summary>
        string connectionString = string.Empty;
        string databaseFileName;
        /// <summary>
        /// Guards every database access in this class. A C# lock can be re-entered on the same
        /// thread, so AddDevice can hold it, call IsDeviceBackupExists, and that call can in turn
        /// enter MakeSureDatabaseExists, all without deadlocking.
        /// </summary>
        object lockObject = new object();
        bool licenceDbCreated = false;
        /// <summary>
        /// Makes the ApiUser upgrade branch in MakeSureDatabaseExists run at most once per
        /// instance.
        /// </summary>
        bool checkForApiUserTable = true;
        /// <summary>
        /// Shared result buffer for GetDevices, which replaces it on each call. A failed call
        /// therefore returns whatever the last call left here, and null if no call has succeeded
        /// yet.
        /// </summary>
        ObservableCollection<IDeviceInfo> _devices;
        #endregion fields

        #region constructor, initializer
        /// <summary>
        /// Only stores the injected services. The file path and the schema are not touched until
        /// init is called.
        /// </summary>
        public DeviceManager(ILoggerFacade logger, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings)
        {
            this.logger = logger;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
        }

        /// <summary>
        /// Must be called once before any other method. It takes the database path from
        /// LicenseSqliteDb, derives the connection string from it, and then creates or upgrades the
        /// schema.
        /// </summary>
        public void init()
        {
            databaseFileName = applicationConfigurationLoader.getApplicationConfiguration().LicenseSqliteDb;
            connectionString = "data source=" + databaseFileName;
            MakeSureDatabaseExists();
        }
        #endregion constructor, initializer

        #region create database if doesnt exist and update to latest version
        /// <summary>
        /// Holds lockObject and takes one of two branches. If the file is missing, it creates the
        /// file together with the DeviceList, ApiUser and OAuth2AccessToken tables. Otherwise, the
        /// first time it runs on this instance, it rebuilds the two API tables. The query methods
        /// call it again before their own work, so a database file deleted while the program runs
        /// is recreated on the next call.
        /// </summary>
        private void MakeSureDatabaseExists()
        {
            lock (lockObject)
            {
                // The file check alone picks the branch: a missing file leads to creation, and an
                // existing file leads to the one-time upgrade path.
                if (!(File.Exists(databaseFileName)) && !(licenceDbCreated))
                {
                    try
                    {
                        logger.Log("Creating database ... " + databaseFileName, Category.Debug, Priority.Low);

                        // Creates an empty database file, which the three CREATE TABLE statements
                        // below then fill with the schema.
                        SQLiteConnection.CreateFile(databaseFileName);

                        var db_connection = "data source=" + databaseFileName;
                        using (var m_dbConnection = new SQLiteConnection(db_connection))
                        {
                            m_dbConnection.Open();

                            using (var cmd = m_dbConnection.CreateCommand())
                            {
                                // Every column except ID is a VARCHAR because all stored values
                                // are encrypted text. AssignDate is also text, holding an
                                // encrypted formatted date or an encrypted placeholder.
                                string sql = "CREATE TABLE DeviceList (ID INTEGER PRIMARY KEY  AUTOINCREMENT  NOT NULL, DeviceName VARCHAR, SerialNumber VARCHAR, ProductType VARCHAR, UniqueDeviceID VARCHAR, ProductVersion VARCHAR, FirmwareVersion VARCHAR, IMSI VARCHAR, IMEI VARCHAR, ICICD VARCHAR, PhoneNumber VARCHAR, AssignDate VARCHAR)";
                                cmd.CommandText = sql;
                                cmd.ExecuteNonQuery();

                                sql = "CREATE TABLE ApiUser (ID INTEGER PRIMARY KEY  AUTOINCREMENT  NOT NULL, EmailAddress VARCHAR, Guid VARCHAR, Name VARCHAR)";
                                cmd.CommandText = sql;
                                cmd.ExecuteNonQuery();

                                sql = "CREATE TABLE OAuth2AccessToken (ID INTEGER PRIMARY KEY  AUTOINCREMENT  NOT NULL, ApiUserFK INTEGER, AccessToken VARCHAR, TokenType VARCHAR, RefreshToken VARCHAR, ExpiresIn VARCHAR, Scope VARCHAR)";
                                cmd.CommandText = sql;
                                cmd.ExecuteNonQuery();
                                cmd.Dispose();
                            }

                            m_dbConnection.Close();
                        }
                        GC.Collect();
                    }
                    catch (Exception ex)
                    {
                        // A failure partway through leaves the file in place with only some of the
                        // tables. Later calls then take the upgrade branch instead of creating it
                        // again.
                        logger.Log(ex.ToString(), Category.Exception, Priority.High);
                    }
                    finally
                    {
                        // Drops pooled SQLite connections so no open handle on the database file
                        // outlives this call, whether the creation succeeded or not.
                        SQLiteConnection.ClearAllPools();
                        GC.Collect();
                    }
                }
                else
                {
                    try
                    {
                        #region upgrade to include api user
                        if (checkForApiUserTable)
                        {
                            // The flag is cleared before any work is done, so a failure inside
                            // this block is logged and the upgrade is not tried again for the life
                            // of this instance.
                            checkForApiUserTable = false;

                            string db_connection = "data source=" + databaseFileName;
                            using (var m_dbConnection = new SQLiteConnection(db_connection))
                            {
                                m_dbConnection.Open();

                                // Reads SQLite's schema catalog to find out whether a table named
                                // ApiUser is already present.
                                var existCheck = @"SELECT name FROM sqlite_master WHERE name='ApiUser'";
                                bool exists = false;
                                using (var cmd = new SQLiteCommand(m_dbConnection))
                                {
                                    cmd.CommandText = existCheck;
                                    cmd.Prepare();

                                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                                    {
                                        if (rdr.Read())
                                        {
                                            var name = rdr.GetStringOrEmpty("name");
                                            exists = true;
                                        }
                                    }
                                }
                                // drop api user table
                                if (exists)
                                {
                                    // When ApiUser exists, both it and OAuth2AccessToken are
                                    // dropped, and the block below recreates them empty. As a
                                    // result, the first call on each instance against an existing
                                    // file discards every stored API user and token.
                                    using (var cmd = m_dbConnection.CreateCommand())
                                    {
                                        string sql = "DROP TABLE ApiUser";
                                        cmd.CommandText = sql;
                                        cmd.ExecuteNonQuery();

                                        sql = "DROP TABLE OAuth2AccessToken";
                                        cmd.CommandText = sql;
                                        cmd.ExecuteNonQuery();

                                        exists = false;

                                        cmd.Dispose();
                                    }
                                }

                                // This is true either because ApiUser was missing or because it
                                // was just dropped, so the two API tables are always created fresh
                                // here.
                                if (!exists)
                                {
                                    using (var cmd = m_dbConnection.CreateCommand())
                                    {
                                        string sql = "CREATE TABLE ApiUser (ID INTEGER PRIMARY KEY  AUTOINCREMENT  NOT NULL, EmailAddress VARCHAR, Guid VARCHAR, Name VARCHAR)";
                                        cmd.CommandText = sql;
                                        cmd.ExecuteNonQuery();

                                        sql = "CREATE TABLE OAuth2AccessToken (ID INTEGER PRIMARY KEY  AUTOINCREMENT  NOT NULL, ApiUserFK INTEGER, AccessToken VARCHAR, TokenType VARCHAR, RefreshToken VARCHAR, ExpiresIn VARCHAR, Scope VARCHAR)";
                                        cmd.CommandText = sql;
                                        cmd.ExecuteNonQuery();
                                        cmd.Dispose();
                                    }
                                }

                                m_dbConnection.Close();
                            }
                            GC.Collect();
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Log(ex.ToString(), Category.Exception, Priority.High);
                    }
                    finally
                    {
                        SQLiteConnection.ClearAllPools();
                        GC.Collect();
                    }
                }
            }
        }
        #endregion

        #region public - Get, Update devices
        /// <summary>
        /// Returns the decrypted rows of DeviceList as a new collection. With assignedOnly set, it
        /// keeps rows whose AssignDate is non-null and differs from the fixed encrypted literal.
        /// Otherwise it keeps rows with a non-empty UniqueDeviceID. AssignDate itself is not copied
        /// into the result.
        /// </summary>
        public ObservableCollection<IDeviceInfo> GetDevices(bool assignedOnly)
        {
            try
            {
                lock (lockObject)
                {
                    using (var m_dbConnection = new SQLiteConnection(connectionString))
                    {
                        m_dbConnection.Open();

                        using (var cmd = m_dbConnection.CreateCommand())
                        {
                            if (assignedOnly)
                                cmd.CommandText = "SELECT * FROM DeviceList WHERE AssignDate IS NOT NULL AND AssignDate <>'X8Y73fcPr6hs+1l5ruLiIQ=='";
                            else
                                cmd.CommandText = "SELECT * FROM DeviceList WHERE UniqueDeviceID IS NOT NULL AND UniqueDeviceID <>''";

                            // A fresh collection is built on each call, so callers holding an
                            // earlier result do not see it change.
                            _devices = new ObservableCollection<IDeviceInfo>();
                            SQLiteDataReader reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                DeviceInfo device = new DeviceInfo();
                                // GetStringOrNull returns null for NULL columns, and that null is
                                // passed on to Decrypt as is.
                                device.DeviceName = CryptorEngine.Decrypt(reader.GetStringOrNull("DeviceName"), true);
                                device.SerialNumber = CryptorEngine.Decrypt(reader.GetStringOrNull("SerialNumber"), true);
                                device.ProductType = CryptorEngine.Decrypt(reader.GetStringOrNull("ProductType"), true);
                                device.DeviceId = CryptorEngine.Decrypt(reader.GetStringOrNull("UniqueDeviceID"), true);
                                device.ProductVersion = CryptorEngine.Decrypt(reader.GetStringOrNull("ProductVersion"), true);
                                device.FirmwareVersion = CryptorEngine.Decrypt(reader.GetStringOrNull("FirmwareVersion"), true);
                                device.Imsi = CryptorEngine.Decrypt(reader.GetStringOrNull("IMSI"), true);
                                device.Imei = CryptorEngine.Decrypt(reader.GetStringOrNull("IMEI"), true);
                                device.DevicePhoneNumber = CryptorEngine.Decrypt(reader.GetStringOrNull("PhoneNumber"), true);
                                _devices.Add(device);
                            }

                            reader.Close();
                            cmd.Dispose();
                        }

                        m_dbConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }

            // Reached on both success and failure. After a logged exception, the list from an
            // earlier call, or null, is returned.
            return _devices;
        }

        /// <summary>
        /// Sets AssignDate to the encrypted current local time on every DeviceList row whose
        /// encrypted UniqueDeviceID matches. If no row matches, nothing changes and no error is
        /// reported.
        /// </summary>
        public void AssignDevice(IDeviceInfo device)
        {
            lock (lockObject)
            {
                string dt = null;

                try
                {
                    using (var m_dbConnection = new SQLiteConnection(connectionString))
                    {
                        m_dbConnection.Open();

                        using (var cmd = m_dbConnection.CreateCommand())
                        {
                            DateTime d = DateTime.Now;
                            // Uses a 12-hour clock with an AM/PM designator, so a time of 14:05 is
                            // written as 02:05 PM after the date part.
                            dt = d.ToString("yyyy/MM/dd hh:mm tt");
                            cmd.CommandText = "UPDATE DeviceList SET AssignDate =@AssignDate WHERE UniqueDeviceID = @UniqueDeviceID";
                            cmd.Parameters.AddWithValue("@AssignDate", CryptorEngine.Encrypt(dt, true));
                            // The id is encrypted before comparison, so the match relies on
                            // Encrypt giving the same ciphertext for the same DeviceId each time.
                            cmd.Parameters.AddWithValue("@UniqueDeviceID", CryptorEngine.Encrypt(device.DeviceId, true));
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                        m_dbConnection.Close();
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(ex.ToString(), Category.Exception, Priority.High);
                }
            }
        }
        #endregion

        #region public - CRUD

        /// <summary>
        /// Returns true when at least one DeviceList row has the encrypted DeviceId, whatever its
        /// assignment state. It returns false when no row matches or when any exception occurs.
        /// </summary>
        public bool IsDeviceBackupExists(IDeviceInfo device)
        {
            try
            {
                // Called outside the lock but takes the lock itself, so a missing file is
                // recreated before the lookup runs.
                MakeSureDatabaseExists();

                lock (lockObject)
                {
                    using (var m_dbConnection = new SQLiteConnection(connectionString))
                    {
                        m_dbConnection.Open();

                        using (var cmd = m_dbConnection.CreateCommand())
                        {
                            cmd.CommandText = "SELECT UniqueDeviceID FROM DeviceList WHERE UniqueDeviceID =@UniqueDeviceID";
                            cmd.Parameters.AddWithValue("@UniqueDeviceID", CryptorEngine.Encrypt(device.DeviceId, true));
                            SQLiteDataReader reader = cmd.ExecuteReader();
                            if (reader.Read())
                            {
                                reader.Close();
                                cmd.Dispose();
                                m_dbConnection.Close();
                                return true;
                            }
                            else
                            {
                                reader.Close();
                                cmd.Dispose();
                                m_dbConnection.Close();
                            }
                        }

                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
                return false;
            }
        }

        /// <summary>
        /// Returns the decrypted AssignDate of the first row matching DeviceId whose AssignDate is
        /// non-null and differs from the fixed encrypted literal. Returns null when no such row
        /// exists.
        /// </summary>
        public string IsUniqueDeviceIdAssigned(IDeviceInfo device)
        {
            try
            {
                MakeSureDatabaseExists();

                lock (lockObject)
                {
                    using (var m_dbConnection = new SQLiteConnection(connectionString))
                    {
                        m_dbConnection.Open();

                        using (var cmd = m_dbConnection.CreateCommand())
                        {
                            // The same AssignDate filter as GetDevices and RegisteredDeviceCount,
                            // so all three agree on which devices count as assigned.
                            cmd.CommandText = "SELECT UniqueDeviceID, AssignDate FROM DeviceList WHERE UniqueDeviceID =@UniqueDeviceID and AssignDate IS NOT NULL AND AssignDate<>'X8Y73fcPr6hs+1l5ruLiIQ=='";
                            cmd.Parameters.AddWithValue("@UniqueDeviceID", CryptorEngine.Encrypt(device.DeviceId, true));
                            SQLiteDataReader reader = cmd.ExecuteReader();
                            if (reader.Read())
                            {
                                var assignDate = reader.GetStringOrEmpty("AssignDate");
                                // Empty values skip decryption and come back as an empty string,
                                // which callers receive instead of null.
                                if (!string.IsNullOrEmpty(assignDate))
                                    assignDate = CryptorEngine.Decrypt(assignDate, true);

                                reader.Close();
                                cmd.Dispose();
                                m_dbConnection.Close();
                                return assignDate;
                            }
                            else
                            {
                                reader.Close();
                                cmd.Dispose();
                                m_dbConnection.Close();
                            }
                        }

                        return null;
                    }
                }
            }
            catch (SQLiteException ex)
            {
                // Only SQLite errors are caught here. Any other exception, such as a null device
                // or a failure inside Encrypt or Decrypt, reaches the caller.
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
                return null;
            }
        }

        /// <summary>
        /// Inserts or updates a device depending on whether its encrypted DeviceId is already
        /// stored. It returns true once the statement runs and false after a logged exception.
        /// </summary>
        public bool AddDevice(IDeviceInfo device)
        {
            try
            {
                lock (lockObject)
                {
                    // Runs while lockObject is already held. This works because the lock can be
                    // re-entered, as is the lock taken inside MakeSureDatabaseExists.
                    if (IsDeviceBackupExists(device))
                    {
                        using (var m_dbConnection = new SQLiteConnection(connectionString))
                        {
                            m_dbConnection.Open();

                            using (var cmd = m_dbConnection.CreateCommand())
                            {
                                // The update path rewrites only name, product type, versions and
                                // phone number. SerialNumber, IMSI, IMEI and AssignDate keep their
                                // stored values, so re-adding a device does not reset its
                                // assignment.
                                cmd.CommandText = "UPDATE DeviceList SET DeviceName =@DeviceName, " +
                                    "ProductType =@ProductType, " +
                                    "ProductVersion =@ProductVersion, " +
                                    "FirmwareVersion =@FirmwareVersion, " +
                                    "PhoneNumber =@PhoneNumber " +
                                    "WHERE UniqueDeviceID =@UniqueDeviceID";
                                cmd.Parameters.AddWithValue("@DeviceName", CryptorEngine.Encrypt(device.DeviceName, true));
                                cmd.Parameters.AddWithValue("@ProductType", CryptorEngine.Encrypt(device.ProductType, true));
                                cmd.Parameters.AddWithValue("@ProductVersion", CryptorEngine.Encrypt(device.ProductVersion, true));
                                cmd.Parameters.AddWithValue("@FirmwareVersion", CryptorEngine.Encrypt(device.FirmwareVersion, true));
                                cmd.Parameters.AddWithValue("@PhoneNumber", CryptorEngine.Encrypt(device.DevicePhoneNumber, true));
                                cmd.Parameters.AddWithValue("@UniqueDeviceID", CryptorEngine.Encrypt(device.DeviceId, true));
                                cmd.ExecuteNonQuery();
                                cmd.Dispose();
                            }

                            m_dbConnection.Close();
                            return true;
                        }
                    }
                    else
                    {
                        using (var m_dbConnection = new SQLiteConnection(connectionString))
                        {
                            m_dbConnection.Open();

                            using (var cmd = m_dbConnection.CreateCommand())
                            {
                                cmd.CommandText = "INSERT INTO DeviceList(DeviceName,SerialNumber,ProductType,UniqueDeviceID,ProductVersion,FirmwareVersion,IMSI,IMEI,PhoneNumber,AssignDate) VALUES (" +
                                "@DeviceName, @SerialNumber,@ProductType,@UniqueDeviceID,@ProductVersion,@FirmwareVersion,@IMSI,@IMEI,@PhoneNumber,@AssignDate)";
                                cmd.Parameters.AddWithValue("@DeviceName", CryptorEngine.Encrypt(device.DeviceName, true));
                                cmd.Parameters.AddWithValue("@SerialNumber", CryptorEngine.Encrypt(device.SerialNumber, true));
                                cmd.Parameters.AddWithValue("@ProductType", CryptorEngine.Encrypt(device.ProductType, true));
                                cmd.Parameters.AddWithValue("@UniqueDeviceID", CryptorEngine.Encrypt(device.DeviceId, true));
                                cmd.Parameters.AddWithValue("@ProductVersion", CryptorEngine.Encrypt(device.ProductVersion, true));
                                cmd.Parameters.AddWithValue("@FirmwareVersion", CryptorEngine.Encrypt(device.FirmwareVersion, true));
                                cmd.Parameters.AddWithValue("@IMSI", CryptorEngine.Encrypt(device.Imsi, true));
                                cmd.Parameters.AddWithValue("@IMEI", CryptorEngine.Encrypt(device.Imei, true));
                                cmd.Parameters.AddWithValue("@PhoneNumber", CryptorEngine.Encrypt(device.DevicePhoneNumber, true));
                                // New rows get the encrypted text "NOT ASSIGNED" rather than NULL,
                                // so they stay visible to the IS NOT NULL filters until compared
                                // against the fixed literal.
                                cmd.Parameters.AddWithValue("@AssignDate", CryptorEngine.Encrypt("NOT ASSIGNED", true));
                                cmd.ExecuteNonQuery();
                                cmd.Dispose();
                            }

                            m_dbConnection.Close();
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
                return false;
            }
        }

        /// <summary>
        /// Counts distinct encrypted UniqueDeviceID values among assigned rows. For example, three
        /// assigned rows where two share an id give 2. It returns 0 when no row is read or an
        /// exception occurs, and may return null if the count column reads as null.
        /// </summary>
        public int? RegisteredDeviceCount()
        {
            try
            {
                MakeSureDatabaseExists();

                lock (lockObject)
                {
                    using (var m_dbConnection = new SQLiteConnection(connectionString))
                    {
                        m_dbConnection.Open();

                        using (var cmd = m_dbConnection.CreateCommand())
                        {
                            // DISTINCT counts duplicate rows for the same device only once, using
                            // the same assigned filter as GetDevices.
                            cmd.CommandText = "SELECT Count(DISTINCT UniqueDeviceID) as RegisteredDeviceCount FROM DeviceList WHERE AssignDate IS NOT NULL AND AssignDate<>'X8Y73fcPr6hs+1l5ruLiIQ=='";
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    var cnt_device = reader.GetInt32OrNull("RegisteredDeviceCount");

                                    reader.Close();
                                    cmd.Dispose();

                                    m_dbConnection.Close();

                                    GC.Collect();

                                    return cnt_device;
                                }
                                else
                                {
                                    reader.Close();
                                }
                            }

                            cmd.Dispose();

                            m_dbConnection.Close();

                            GC.Collect();

                            // Reached only if the aggregate query returns no row.
                            return 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
                return 0;
            }
            finally
            {
                // Runs after every return path, including the early one inside the reader, so
                // pooled connections are cleared on every call.
                SQLiteConnection.ClearAllPools();
                GC.Collect();
            }
        }

        /// <summary>
        /// Inserts one ApiUser row and one OAuth2AccessToken row linked to it through ApiUserFK,
        /// using the same connection and command. It returns true when both inserts run and false
        /// after a logged exception.
        /// </summary>
        public bool AddApiUserAndToken(UserResponseDTO user, OAuth2AccessToken oAuth2AccessToken)
        {
            try
            {
                lock (lockObject)
                {
                    using (var m_dbConnection = new SQLiteConnection(connectionString))
                    {
                        m_dbConnection.Open();

                        using (var cmd = m_dbConnection.CreateCommand())
                        {
                            cmd.CommandText = "INSERT INTO ApiUser(EmailAddress,Guid,Name) VALUES (@EmailAddress, @Guid,@Name)";
                            // The email is lower-cased before encryption, and GetApiUserInfo
                            // lower-cases its argument the same way, so lookups ignore letter
                            // case. A null EmailAddress throws here and is logged as a failure.
                            cmd.Parameters.AddWithValue("@EmailAddress", CryptorEngine.Encrypt(user.EmailAddress.ToLower(), true));
                            cmd.Parameters.AddWithValue("@Guid", CryptorEngine.Encrypt(user.Id, true));
                            cmd.Parameters.AddWithValue("@Name", CryptorEngine.Encrypt(user.Name, true));
                            cmd.ExecuteNonQuery();
                            // Clears the insert parameters so they are not carried into the scalar
                            // query and the second insert that reuse this command.
                            cmd.Parameters.Clear();

                            // last_insert_rowid is scoped to the connection, so it must run on
                            // this connection right after the ApiUser insert to return that row's
                            // ID.
                            string sql = "select last_insert_rowid()";
                            cmd.CommandText = sql;

                            Int64 LastRowID = (Int64)cmd.ExecuteScalar();

                            cmd.CommandText = "INSERT INTO OAuth2AccessToken(ApiUserFK,AccessToken,TokenType,RefreshToken,ExpiresIn,Scope) VALUES (@ApiUserFK, @AccessToken,@TokenType,@RefreshToken,@ExpiresIn,@Scope)";
                            // Stores the new ApiUser ID as the link that GetApiUserInfo joins on.
                            cmd.Parameters.AddWithValue("@ApiUserFK", LastRowID);
                            cmd.Parameters.AddWithValue("@AccessToken", CryptorEngine.Encrypt(oAuth2AccessToken.AccessToken, true));
                            cmd.Parameters.AddWithValue("@TokenType", CryptorEngine.Encrypt(oAuth2AccessToken.TokenType, true));
                            cmd.Parameters.AddWithValue("@RefreshToken", CryptorEngine.Encrypt(oAuth2AccessToken.RefreshToken, true));
                            cmd.Parameters.AddWithValue("@ExpiresIn", CryptorEngine.Encrypt(oAuth2AccessToken.ExpiresIn, true));
                            cmd.Parameters.AddWithValue("@Scope", CryptorEngine.Encrypt(oAuth2AccessToken.Scope, true));
                            cmd.ExecuteNonQuery();

                            cmd.Dispose();
                        }

                        m_dbConnection.Close();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
                return false;
            }
        }

        /// <summary>
        /// Looks up an API user by email and returns the decrypted user fields with the linked
        /// token. It returns null when no joined row matches or an exception occurs.
        /// </summary>
        public ApiUserInfo GetApiUserInfo(string emailAddress)
        {
            try
            {
                MakeSureDatabaseExists();

                lock (lockObject)
                {
                    using (var m_dbConnection = new SQLiteConnection(connectionString))
                    {
                        m_dbConnection.Open();

                        ApiUserInfo apiUserInfo = null;

                        using (var cmd = m_dbConnection.CreateCommand())
                        {
                            // The inner join drops users with no token row. If an email has
                            // several joined rows, only the first one read is used.
                            cmd.CommandText = "SELECT u.ID, u.EmailAddress, u.Guid, u.Name, o.AccessToken, o.TokenType, o.RefreshToken, o.ExpiresIn, o.Scope FROM ApiUser u INNER JOIN OAuth2AccessToken o on o.ApiUserFK = u.ID WHERE u.EmailAddress =@EmailAddress";
                            // Lower-cased and encrypted to match how AddApiUserAndToken stored the
                            // address. A null emailAddress throws and leads to a logged null
                            // result.
                            cmd.Parameters.AddWithValue("@EmailAddress", CryptorEngine.Encrypt(emailAddress.ToLower(), true));
                            SQLiteDataReader reader = cmd.ExecuteReader();
                            if (reader.Read())
                            {
                                apiUserInfo = new ApiUserInfo();
                                apiUserInfo.Id = reader.GetInt32("ID");
                                apiUserInfo.EmailAddress = CryptorEngine.Decrypt(reader.GetStringOrNull("EmailAddress"), true);
                                apiUserInfo.Guid = CryptorEngine.Decrypt(reader.GetStringOrNull("Guid"), true);
                                apiUserInfo.Name = CryptorEngine.Decrypt(reader.GetStringOrNull("Name"), true);
                                apiUserInfo.OAuth2AccessToken = new OAuth2AccessToken();
                                apiUserInfo.OAuth2AccessToken.AccessToken = CryptorEngine.Decrypt(reader.GetStringOrNull("AccessToken"), true);
                                apiUserInfo.OAuth2AccessToken.TokenType = CryptorEngine.Decrypt(reader.GetStringOrNull("TokenType"), true);
                                apiUserInfo.OAuth2AccessToken.RefreshToken = CryptorEngine.Decrypt(reader.GetStringOrNull("RefreshToken"), true);
                                apiUserInfo.OAuth2AccessToken.ExpiresIn = CryptorEngine.Decrypt(reader.GetStringOrNull("ExpiresIn"), true);
                                apiUserInfo.OAuth2AccessToken.Scope = CryptorEngine.Decrypt(reader.GetStringOrNull("Scope"), true);
                            }

                            reader.Close();
                            cmd.Dispose();
                            m_dbConnection.Close();
                        }

                        // Still null when the reader found no row.
                        return apiUserInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
                return null;
            }

        }
        #endregion
    }
}
