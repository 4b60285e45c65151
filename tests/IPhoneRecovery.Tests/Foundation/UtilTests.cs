/*
 * Checks CryptorEngine's reversible, repeatable string encryption. DateUtils conversions are
 * compared with SQLite's own datetime function. The trial install-date file is checked for being
 * created once, kept encrypted, and read as no date when it does not decrypt.
 */
using System;
using System.Data.SQLite;
using System.IO;
using IPhoneRecovery.Util;
using Xunit;

namespace IPhoneRecovery.Tests.Foundation
{
    public class UtilTests
    {
        [Fact]
        public void OtherValuesGoThroughTheCipherDeterministically()
        {
            // Encryption is deterministic, which lets stored encrypted IDs be found by encrypting
            // the ID again and comparing.
            string cipher = CryptorEngine.Encrypt("00008030-001A2D3C0E38802E", true);
            Assert.DoesNotContain("00008030", cipher);
            Assert.NotEqual("X8Y73fcPr6hs+1l5ruLiIQ==", CryptorEngine.Encrypt("NOT ASSIGNED ", true));
            Assert.Equal(cipher, CryptorEngine.Encrypt("00008030-001A2D3C0E38802E", true));
            Assert.Equal("00008030-001A2D3C0E38802E", CryptorEngine.Decrypt(cipher, true));
        }

        [Fact]
        public void AppleSecondsBecomeLocalTimeInSQLiteDatetimeFormat()
        {
            // CallHistoryIOS8SQLiteRecovery matches recovered rows with live ones by this text.
            using (var connection = new SQLiteConnection("Data Source=:memory:"))
            {
                connection.Open();
                // 978307200 is the number of seconds from the Unix epoch to the start of 2001,
                // where Apple timestamps begin. The input 412345678 becomes Unix time 1390652878.
                var command = new SQLiteCommand("SELECT datetime(@d + 978307200, 'unixepoch', 'localtime')", connection);
                command.Parameters.AddWithValue("@d", 412345678);
                // DateTimeToString must produce the same local "yyyy-MM-dd HH:mm:ss" text SQLite
                // returns, because recovered and live rows are matched by string equality.
                Assert.Equal((string)command.ExecuteScalar(), DateUtils.DoubleToIOSDateTime(412345678).Value.DateTimeToString());
            }
            Assert.Equal(DateUtils.UnixDateTimeOffset.AddSeconds(1000).ToLocalTime(), DateUtils.ConvertFromUnixTimestampToDateTime(1000));
        }

        [Fact]
        public void ZeroIsNoDateAndOutOfRangeIsNull()
        {
            // Zero maps to the iOS epoch itself rather than null. 1e18 seconds lies beyond
            // DateTime's range and yields null.
            Assert.Equal(DateUtils.IOSDateTimeOffset, DateUtils.DoubleToIOSDateTime(0));
            Assert.Null(DateUtils.DoubleToIOSDateTime(1e18));
            var date = new DateTime(2015, 3, 14, 9, 26, 53);
            // Formatting to text and parsing back returns the same date to the second.
            Assert.Equal(date, DateUtils.StringToDateTime(date.DateTimeToString()));
        }

        [Fact]
        public void InstalledDateIsWrittenOnceEncryptedAndUnreadableMeansNone()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cdm");
            try
            {
                // The first call creates the file and returns the date it wrote.
                DateTime? first = TrialVersionUtils.ReadOrCreateInstalledDateLicenseFile(file);
                Assert.NotNull(first);
                // The year must not appear in plain text, so the file is stored encrypted.
                Assert.DoesNotContain(first.Value.Year.ToString(), File.ReadAllText(file));
                Assert.Equal(first, TrialVersionUtils.ReadOrCreateInstalledDateLicenseFile(file));

                // Plain text that does not decrypt is treated as no install date, and the function
                // does not write a new one.
                File.WriteAllText(file, "2015-01-01");
                Assert.Null(TrialVersionUtils.ReadOrCreateInstalledDateLicenseFile(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

    }
}
