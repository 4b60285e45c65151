/*
 * Carves appointments out of a raw database file without opening it through SQLite, by scanning
 * for record headers laid out in the SQLite record format. Recover loads the whole file into the
 * bytes field and slides over it looking for a fixed fingerprint of header bytes. At each hit it
 * decodes the header's varint serial types, using huffman_check, huffman_calc and getDataType,
 * into parallel lists of type names and byte lengths. It then walks the record body by those
 * lengths and copies a few text columns and two 4-byte dates into a new Appointment added to
 * Appointments. The DOS date and byte-to-integer helpers are static and independent of the scan.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.CalendarsModule.Services
{
    public class SDICalendarsSQLiteRecovery
    {
        private DateTime _checkedDateTime = DateTime.Now;
        private string CalendarDBFilePath = string.Empty;
        /// <summary>
        /// Holds the results of the latest Recover call; it is cleared at the start of each call.
        /// </summary>
        public List<IPhoneRecovery.Models.Calendar.Appointment> Appointments = new List<IPhoneRecovery.Models.Calendar.Appointment>();
        private long length;
        /// <summary>
        /// Whole-file buffer, filled by Recover and set back to null when the scan ends.
        /// </summary>
        private byte[] bytes = null;

        public SDICalendarsSQLiteRecovery() { }

        public void Recover(string sqliteDatabaseFileFullPath, ref BackgroundWorker worker)
        {
            Appointments.Clear();
            using (FileStream fs = new FileStream(sqliteDatabaseFileFullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Any exception inside the scan is swallowed, so Recover returns normally with the
                // appointments found so far. Reading beyond the array near the end of the file is
                // one such exception.
                try
                {
                    if (fs != null)
                    {
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            fs.Seek(0, SeekOrigin.Begin);
                            length = fs.Length;
                            bytes = br.ReadBytes((int)length);
                        }
                        fs.Close();
                    }

                    // Each i is a candidate position one byte before a record header. The varint
                    // at i+1 decides how far the fingerprint offsets shift.
                    for (int i = 0; i < length - 6; i++)
                    {
                        int checkLength = huffman_check(i + 1, bytes);
                        int check1, check2, check3, check4, check5, check6;
                        // The fixed offsets 2,4,6,7,8,9 are what the formula gives for a one-byte
                        // varint. A longer first varint shifts them all by checkLength-1; for
                        // example, length 3 gives 4,6,8,9,10,11.
                        if (checkLength > 1)
                        {
                            check1 = checkLength + 1;
                            check2 = check1 + 1 + 1;
                            check3 = check2 + 1 + 1;
                            check4 = check3 + 1;
                            check5 = check4 + 1;
                            check6 = check5 + 1;
                        }
                        else
                        {
                            check1 = 2; check2 = 4; check3 = 6; check4 = 7; check5 = 8; check6 = 9;
                        }
                        // The position is treated as a record header only when all six bytes match
                        // the listed values. Otherwise the scan moves on by one byte.
                        if ((bytes[i + check1] == 1 || bytes[i + check1] == 8 || bytes[i + check1] == 2)
                                                   && (bytes[i + check2] == 4 || bytes[i + check2] == 9)
                                                   && (bytes[i + check3] == 4 || bytes[i + check3] == 9)
                                                   && (bytes[i + check4] == 8 || bytes[i + check4] == 9)
                                                   && (bytes[i + check5] == 1)
                                                   && (bytes[i + check6] == 8))
                        {
                            // start is the first serial-type byte. This first pass measures the
                            // header in bytes. Because j counts bytes, each multi-byte varint
                            // skips its extra bytes and raises maxColumns by the same amount, so
                            // exactly 50 varints are counted.
                            int start = i + 1;
                            int columns = 51;
                            int maxColumns = 50;
                            int size = 0;
                            for (int j = 0; j < maxColumns; j++)
                            {
                                checkLength = huffman_check(start + j, bytes);
                                if (checkLength > 1)
                                {
                                    j = j + checkLength - 1;
                                    maxColumns = maxColumns + checkLength - 1;
                                    size = size + checkLength;
                                }
                                else
                                {
                                    size++;
                                }
                            }
                            // The byte right after the 50 varints decides the column count. A
                            // zero, which is serial type NULL, is taken as a 51st column; any
                            // other value leaves 50.
                            int headerAddressF = size + i;
                            if (bytes[headerAddressF + 1] == 0) columns = 51;
                            else columns = 50;

                            List<string> table_pattern = new List<string>();
                            List<string> table_pattern1 = new List<string>();
                            size = 0;
                            // This second pass reads the same header again and records each
                            // varint's type name and byte length. j and columns again advance in
                            // bytes, so the lists get exactly one entry per varint.
                            for (int j = 0; j < columns; j++)
                            {
                                string[] ret = new string[2] { "", "" };
                                checkLength = huffman_check(start + j, bytes);
                                int values = huffman_calc(start + j, checkLength, bytes);

                                ret = getDataType(values);
                                if (checkLength > 1)
                                {
                                    j = j + checkLength - 1;
                                    columns = columns + checkLength - 1;
                                    size = size + checkLength;
                                }
                                else
                                {
                                    size++;
                                }

                                table_pattern.Add(ret[0]);
                                table_pattern1.Add(ret[1]);
                            }
                            // After these two steps i equals start + size, the first byte of the
                            // record body, which directly follows the header.
                            i = size + i;
                            i++;

                            IPhoneRecovery.Models.Calendar.Appointment appointment = new IPhoneRecovery.Models.Calendar.Appointment();

                            appointment.Recovered = true;

                            // Here j is a true column index. i is moved past each value before the
                            // value is read, so the value occupies bytes i-colLength up to i.
                            // NULL, the constants 0 and 1, and reserved types have length 0 and
                            // add nothing.
                            for (int j = 0; j < table_pattern1.Count; j++)
                            {
                                int colLength = int.Parse(table_pattern1[j]);
                                string pattern1 = table_pattern[j];
                                i += colLength;

                                if (pattern1 == "0" || pattern1 == "1")
                                {
                                    continue;
                                }
                                else if (pattern1 == "FLOAT")
                                {
                                    big_endian(i - colLength, colLength, bytes);
                                }
                                else if (pattern1 == "INTEGER")
                                {
                                    if (colLength == 4)
                                    {
                                        // 4-byte integers in columns 3 and 5 are read as the
                                        // start and end dates.
                                        if (j == 3 || j == 5)
                                        {
                                            byte[] x = new byte[4];
                                            Array.Copy(bytes, i - colLength, x, 0, colLength);
                                            // BitConverter reads in machine order, and the next
                                            // line reverses the four bytes. On a little-endian
                                            // machine the stored bytes 12 34 56 78 (hex) first
                                            // give 0x78563412, and the swap turns that into
                                            // 0x12345678.
                                            long date = BitConverter.ToInt32(x, 0);

                                            date = ((date & 0xff) << 24) + ((date & 0xff00) << 8) + ((date & 0xff0000) >> 8) + ((date >> 24) & 0xff);
                                            DateTime? dev = DateUtils.LongToIOSDateTime(date);
                                            if (j == 3)
                                                appointment.StartTime = dev;
                                            else
                                                appointment.EndTime = dev;
                                        }
                                    }
                                    else
                                    {
                                        big_endian(i - colLength, colLength, bytes);
                                    }
                                }
                                else if (pattern1 == "NULL" || pattern1 == "RESERVED")
                                {
                                    continue;
                                }
                                else if (pattern1 == "TEXT")
                                {
                                    // Decoded as UTF-8, the text encoding of the database.
                                    string val = Encoding.UTF8.GetString(bytes, i - colLength, colLength);

                                    // Text in columns other than those listed below is decoded but
                                    // not stored.
                                    if (j == 0)
                                    {
                                        appointment.Summary = val;
                                    }
                                    else if (j == 2)
                                    {
                                        appointment.Description = val;
                                    }
                                    else if (j == 4)
                                    {
                                        if (val.Equals("_float"))
                                        {
                                            appointment.StartTimeZone = string.Empty;
                                        }
                                        else
                                        {
                                            appointment.StartTimeZone = val;
                                        }
                                    }
                                    else if (j == 23 || j == 35)
                                    {
                                        continue;
                                    }
                                    else if (j == 24)
                                    {
                                        appointment.UniqueIdentifier = val;
                                    }
                                }
                                else if (pattern1 == "BLOB")
                                {
                                    continue;
                                }
                            }

                            // An appointment is added whenever the fingerprint matched, even if
                            // none of its fields could be filled.
                            Appointments.Add(appointment);
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Drops the buffer so the file's bytes are not kept between calls.
                    bytes = null;
                }
            }
        }

        #region Helper Function
        /// <summary>
        /// Maps a serial type code from the SQLite record format to a storage class and a byte
        /// length, both as strings. Codes 5 and 6 are integers of 6 and 8 bytes, and 8 and 9 are
        /// the constants 0 and 1 with no body bytes. Even codes from 12 are BLOBs and odd codes
        /// from 13 are TEXT; for example, 133 gives TEXT of (133-13)/2 = 60 bytes.
        /// </summary>
        string[] getDataType(int value)
        {
            switch (value)
            {
                case 0:
                    return new string[2] { "NULL", "0" };
                case 1:
                    return new string[2] { "INTEGER", "1" };
                case 2:
                    return new string[2] { "INTEGER", "2" };
                case 3:
                    return new string[2] { "INTEGER", "3" };
                case 4:
                    return new string[2] { "INTEGER", "4" };
                case 5:
                    return new string[2] { "INTEGER", "6" };
                case 6:
                    return new string[2] { "INTEGER", "8" };
                case 7:
                    return new string[2] { "FLOAT", "8" };
                case 8:
                    return new string[2] { "0", "0" };
                case 9:
                    return new string[2] { "1", "0" };
                case 10:
                    return new string[2] { "RESERVED", "0" };
                case 11:
                    return new string[2] { "RESERVED", "0" };
                default:
                    // UNKNOWN is returned only for negative values, since every code of 12 or more
                    // is either even or odd. Its pattern matches no branch in Recover, and its
                    // length of 0 moves nothing.
                    if (value >= 12 && value % 2 == 0)
                        return new string[2] { "BLOB", ((value - 12) / 2).ToString() };
                    else if (value > 12 && value % 2 != 0)
                        return new string[2] { "TEXT", ((value - 13) / 2).ToString() };
                    else
                        return new string[2] { "UNKNOWN", "0" };


            }
        }

        /// <summary>
        /// Builds an integer from length bytes, most significant first. The last byte is the low
        /// byte and each earlier byte is shifted up 8 bits per position, so bytes 01 02 give 0x0102
        /// = 258.
        /// </summary>
        int big_endian(int start, int length, byte[] bytes)
        {
            int value_ = 0x00;
            value_ = bytes[start + length - 1];

            for (int i = length; i > 1; i--)
            {
                value_ += bytes[((start + length) - i)] << ((i - 1) * 8);
            }

            return value_;
        }

        /// <summary>
        /// Decodes a varint whose length is already known. Every byte except the last has its high
        /// bit removed by subtracting 128 and is weighted by a power of 128; the last byte is added
        /// as it stands. For 0x81 0x05, x = 5 + 1*128 = 133.
        /// </summary>
        int huffman_calc(int start, int length, byte[] bytes)
        {
            int x = bytes[((start + length) - 1)];
            for (int i = 1; i <= (length - 1); i++)
            {
                x += ((bytes[((start + i) - 1)] - 128) * ((int)Math.Pow(128.0, (double)(length - i))));
            }
            return x;
        }
        /// <summary>
        /// Length of the varint at start; each byte of 0x80 or more continues it, so 0x81 0x05
        /// has length 2.
        /// </summary>
        int huffman_check(int start, byte[] bytes)
        {
            int len = 1;
            while (bytes[((start + len) - 1)] >= 0x80)
            {
                len++;
            }
            return len;
        }

        /// <summary>
        /// Splits a packed 32-bit DOS value into its two halves: the low 16 bits are the time and
        /// the high 16 bits the date.
        /// </summary>
        public static DateTime GetDateTimeFromDosDateTime(int i32TimeDate)
        {
            short i16Time = (short)(i32TimeDate & 0xffff);
            short i16Date = (short)((i32TimeDate & 0xffff0000) >> 16);
            return GetDateTimeFromDosDateTime(i16Time, i16Date);
        }

        /// <summary>
        /// Decodes the MS-DOS date and time layout. The date holds day in bits 0-4, month in bits
        /// 5-8 and years since 1980 in bits 9-15; the time holds 2-second units, minutes and hours.
        /// For example, date 0x4A21 gives 1 January 2017. An all-zero date gives month 0 and day 0,
        /// which the DateTime constructor rejects with ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime GetDateTimeFromDosDateTime(short i16Time, short i16Date)
        {
            int nYear = 0;
            int nMonth = 1;
            int nDay = 1;
            int nHour = 0;
            int nMin = 0;
            int nSec = 0;

            nDay = i16Date & 31;
            nMonth = (i16Date & 480) >> 5;
            // The masks work on the sign-extended short, so a date with its top bit set still
            // yields the right year: 0xC000 gives 1980 + 96 = 2076.
            nYear = 1980 + ((i16Date & 65024) >> 9);
            nSec = (i16Time & 31) * 2;
            nMin = (i16Time & 2016) >> 5;
            nHour = (i16Time & 63488) >> 11;
            return new DateTime(nYear, nMonth, nDay, nHour, nMin, nSec);
        }

        /// <summary>
        /// Assembles four bytes least significant first, so 01 02 00 00 gives 1 + 2*256 = 513.
        /// </summary>
        public static int ByteToInt32(byte byte0, byte byte1, byte byte2, byte byte3)
        {
            return byte0 + (byte1 * 256) + (byte2 * 256 * 256) + (byte3 * 256 * 256 * 256);
        }

        /// <summary>
        /// Uses the same little-endian order over the first four array elements, so the array needs
        /// at least four.
        /// </summary>
        public static int ByteToInt32(byte[] convertMe)
        {
            return convertMe[0] + (convertMe[1] * 256) + (convertMe[2] * 256 * 256) + (convertMe[3] * 256 * 256 * 256);
        }

        /// <summary>
        /// Combines two bytes least significant first; for example, 34 12 (hex) gives 0x1234.
        /// </summary>
        public static Int16 ByteToInt16(byte[] convertMe)
        {
            return (Int16)(convertMe[0] + (convertMe[1] * 256));
        }

        public static Int16 ByteToInt16(byte byte0, byte byte1)
        {
            return (Int16)(byte0 + (byte1 * 256));
        }

        #endregion
    }
}
