/*
 * Adds name-based accessors to SQLiteDataReader. Each method resolves the column name to an
 * ordinal with GetOrdinal and then reads the value at that ordinal, so callers can map rows by
 * column name. The methods differ in how they treat SQL NULL: the plain getters read without
 * checking, the OrNull variants return null, and others return an empty string, a hyphen string or
 * DateTime.MinValue instead. One date reader treats a stored 0 as null. Readers named OfUtcInt64
 * expect the column to hold DateTime ticks and mark the result as UTC.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using IPhoneRecovery.Models;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Infrastructure.Database
{
    public static class SQLiteDataReaderExtensions
    {
        /// <summary>
        /// There is no DBNull check here, so the column must hold a value. GetByte, GetInt32 and
        /// GetInt64 below follow the same rule, unlike their OrNull counterparts.
        /// </summary>
        public static Boolean GetBoolean(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            Boolean output = r.GetBoolean(ordinal);

            return output;
        }

        /// <summary>
        /// A NULL column yields null rather than false, so callers can tell a missing flag from a
        /// false one.
        /// </summary>
        public static Boolean? GetBooleanOrNull(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            Boolean? output;
            if (r.IsDBNull(ordinal))
            {
                output = null;
            }
            else
            {
                output = r.GetBoolean(ordinal);
            }

            return output;
        }

        public static byte GetByte(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            byte output = r.GetByte(ordinal);

            return output;
        }

        public static int GetInt32(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            int output = r.GetInt32(ordinal);

            return output;
        }

        /// <summary>
        /// The same NULL-to-null pattern is used by the Int64, double and float readers below; only
        /// the typed getter differs.
        /// </summary>
        public static int? GetInt32OrNull(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            int? output;
            if (r.IsDBNull(ordinal))
            {
                output = null;
            }
            else
            {
                output = r.GetInt32(ordinal);
            }

            return output;
        }

        /// <summary>
        /// Reads through GetFloat, so the stored value is returned as single precision even when
        /// the column holds a wider real.
        /// </summary>
        public static float? GetFloatNull(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            float? output;

            if (r.IsDBNull(ordinal))
            {
                output = null;
            }
            else
            {
                output = r.GetFloat(ordinal);
            }

            return output;
        }

        public static long GetInt64(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            long output = r.GetInt64(ordinal);

            return output;
        }

        public static long? GetInt64OrNull(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            long? output;
            if (r.IsDBNull(ordinal))
            {
                output = null;
            }
            else
            {
                output = r.GetInt64(ordinal);
            }

            return output;
        }

        public static double? GetDoubleOrNull(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            double? output;
            if (r.IsDBNull(ordinal))
            {
                output = null;
            }
            else
            {
                output = r.GetDouble(ordinal);
            }

            return output;
        }

        /// <summary>
        /// The stored integer is taken as DateTime ticks of 100 nanoseconds since 0001-01-01, and
        /// the result is marked UTC without any shift. For example, 621355968000000000 becomes
        /// 1970-01-01 00:00 UTC. A tick count outside the DateTime range makes the constructor
        /// throw.
        /// </summary>
        public static DateTime? GetUtcDateTimeOrNullOfUtcInt64(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            DateTime? output;
            if (r.IsDBNull(ordinal))
            {
                output = null;
            }
            else
            {
                output = new DateTime(r.GetInt64(ordinal), DateTimeKind.Utc);
            }

            return output;
        }

        /// <summary>
        /// Unlike the OfUtcInt64 readers, the conversion is left to the provider's GetDateTime
        /// rather than built from stored ticks here.
        /// </summary>
        public static DateTime? GetDateTimeOrNull(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            DateTime? output;
            
            if (r.IsDBNull(ordinal))
            {
                output = null;
            }
            else
            {
                output = r.GetDateTime(ordinal);
            }

            return output;
        }

        /// <summary>
        /// A stored 0 stands for no date. SQL NULL is not checked, so the column must hold an
        /// integer. For example, 0 gives null, and 621355968000000000 gives 1970-01-01 00:00 UTC.
        /// </summary>
        public static DateTime? GetUtcDateTimeOrEncodedNullOfUtcInt64(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            long ticks = r.GetInt64(ordinal);
            DateTime? output;
            if (ticks == 0)
            {
                output = null;
            }
            else
            {
                output = new DateTime(ticks, DateTimeKind.Utc);
            }

            return output;
        }

        /// <summary>
        /// This never returns null. SQL NULL becomes DateTime.MinValue, whose Kind is Unspecified,
        /// while stored ticks give a UTC value, so callers comparing Kind see the difference.
        /// </summary>
        public static DateTime GetUtcDateTimeOfUtcInt64(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            DateTime output;
            if (r.IsDBNull(ordinal))
            {
                output = DateTime.MinValue;
            }
            else
            {
                output = new DateTime(r.GetInt64(ordinal), DateTimeKind.Utc);
            }

            return output;
        }

        /// <summary>
        /// NULL and an actual empty string both come back as String.Empty, so callers cannot tell
        /// them apart.
        /// </summary>
        public static string GetStringOrEmpty(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            String output;
            if (r.IsDBNull(ordinal))
            {
                output = String.Empty;
            }
            else
            {
                output = r.GetString(ordinal); 
            }

            return output;
        }

        public static string GetStringOrNull(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            String output;
            if (r.IsDBNull(ordinal))
            {
                output = null;
            }
            else
            {
                output = r.GetString(ordinal);
            }

            return output;
        }

        /// <summary>
        /// NULL is replaced with StringUtils.EmptyStringHyphen, which gives display code a
        /// placeholder instead of null.
        /// </summary>
        public static string GetStringOrHyphen(this SQLiteDataReader r, string name)
        {
            int ordinal = r.GetOrdinal(name);
            string output;
            if (r.IsDBNull(ordinal))
            {
                output = StringUtils.EmptyStringHyphen;
            }
            else
            {
                output = r.GetString(ordinal);
            }

            return output;
        }

        /// <summary>
        /// Get blob from field to array of byte
        /// </summary>
        /// <param name="r"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static byte[] GetByteArrayOrNull(this SQLiteDataReader r, string name)
        {
            // GetValue returns the stored object, and the cast requires it to be a byte array. A
            // column holding text or a number fails the cast instead of being converted.
            int ordinal = r.GetOrdinal(name);

            if (r.IsDBNull(ordinal))
            {
                return null;
            }

            return (byte[]) r.GetValue(ordinal);
        }



    }
}
