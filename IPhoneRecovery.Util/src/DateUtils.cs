using System;
using System.Globalization;

namespace IPhoneRecovery.Util
{
    /// <summary>
    /// Date conversions for the recovered databases. Apple stores seconds since 2001-01-01 UTC,
    /// older tables seconds since 1970-01-01 UTC; both are shown in local time.
    /// </summary>
    public static class DateUtils
    {
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        public static readonly DateTime IOSDateTimeOffset = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static readonly DateTime UnixDateTimeOffset = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime? DoubleToIOSDateTime(double seconds)
        {
            return FromEpoch(IOSDateTimeOffset, seconds);
        }

        public static DateTime? LongToIOSDateTime(long seconds)
        {
            return FromEpoch(IOSDateTimeOffset, seconds);
        }

        public static DateTime? ConvertFromUnixTimestampToDateTime(double seconds)
        {
            return FromEpoch(UnixDateTimeOffset, seconds);
        }

        /// <summary>
        /// 0 is the databases' "no date" and gives the epoch itself, the value callers test for.
        /// A value out of DateTime's range gives null.
        /// </summary>
        private static DateTime? FromEpoch(DateTime epoch, double seconds)
        {
            if (seconds == 0)
                return epoch;
            try
            {
                return epoch.AddSeconds(seconds).ToLocalTime();
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// Apple 2001 seconds as display text; a value out of range gives a hyphen.
        /// </summary>
        public static string ConvertToString(double seconds)
        {
            DateTime? dateTime = DoubleToIOSDateTime(seconds);
            return dateTime.HasValue ? DateTimeToString(dateTime.Value) : StringUtils.EmptyStringHyphen;
        }

        /// <summary>
        /// The same text as SQLite's datetime(), so recovered rows can be matched with live ones.
        /// </summary>
        public static string DateTimeToString(this DateTime dateTime)
        {
            return dateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime StringToDateTime(string text)
        {
            return DateTime.ParseExact(text, DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static string DateTimeToStringDayMonth(this DateTime dateTime)
        {
            return dateTime.ToString("dd MMMM", CultureInfo.InvariantCulture);
        }

        public static string DateTimeToShortStringForExportToServer(this DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }
    }
}
