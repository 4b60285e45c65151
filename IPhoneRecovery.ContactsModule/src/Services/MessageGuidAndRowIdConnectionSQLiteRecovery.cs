/*
 * Scans raw SQLite data for records that pair a message GUID with a row id, using byte patterns
 * from the "MessageGuidAndRowIdConnection" signature for sms.db. DoRecovery first reads the
 * highest assigned message row id from sqlite_sequence into maxMessageRowId, then loads the
 * patterns and runs the base search. FindSQLiteTableHeader matches each pattern against the bytes
 * and builds a header whose second entry depends on comparing a two-byte value after the GUID text
 * with maxMessageRowId. FillModel copies column values into a MessageGuidRowId, and recovered
 * items reach RecoveredFiltered unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.Messages;
using System.Data.SQLite;
using System.Windows;

namespace IPhoneRecovery.ContactsModule.Services
{
    public class MessageGuidAndRowIdConnectionSQLiteRecovery : AbstractSQLiteRecoveryFullSearch<MessageGuidRowId>
    {
        #region Properties

        /// <summary>
        /// Highest row id handed out for the message table, read in DoRecovery; it stays 0 if
        /// sqlite_sequence has no 'message' row.
        /// </summary>
        public int maxMessageRowId = 0;

        #endregion

        #region Overrides Methods

        /// <summary>
        /// Finds a record header inside a database "Table".
        /// </summary>
        /// <param name="offsetFromStart">Start offset to look from</param>
        /// <returns>Instance of OutputInfo with details about the header</returns>
        public override SQLiteTableHeaderInfo FindSQLiteTableHeader(byte[] data, long offsetFromStart)
        {
            // Remember offset
            long lastOffset = offsetFromStart;

            // Patterns are tried in list order, and each scan restarts at the caller's offset and
            // stops at its first match; across patterns the match with the smallest
            // HeaderStartIndex wins, and on a tie the earlier pattern is kept.
            int idx = 0;
            SQLiteTableHeaderInfo ret = null;

            // For each signature
            while (idx < TablePatterns.Count)
            {
                SQLiteTableHeaderInfo oi = new SQLiteTableHeaderInfo();

                // Implement us being 1 pass behind
                oi.Valid = false;

                // Remember the most recent instance of this info
                if (idx == 0)
                {
                    // Only the first pattern's info is stored up front, so when nothing matches
                    // the caller gets an info with Valid false; with no patterns at all the result
                    // is null.
                    ret = oi;
                }

                // Reset for this pass
                offsetFromStart = lastOffset;



                var signature = TablePatterns.ElementAt(idx);
                idx++;

                // Each header entry is an array of alternatives for one byte position, and a
                // position passes when any alternative passes.
                var header = signature.Header();

                // Compute the mask.
                var mask = header.Select(x => x[0]).ToArray();

                // The bound keeps the whole header inside the data: 100 bytes and a 10-entry
                // header give a last start of 90.
                for (long x = offsetFromStart; x <= (data.Length - header.Count); x++)
                {
                    // Cancellation ends this pattern's scan, and later patterns stop at their
                    // first check.
                    if (Sender.CancellationPending)
                    {
                        break;
                    }

                    // Do the pattern match against bytes.
                    bool found = true;

                    List<long []> recoveredHeader = new List<long []>();

                    int startIndex = -1;
                    int userVersion = -1;

                    for (int j = 0; j < header.Count; j++)
                    {
                        if (Sender.CancellationPending ||
                            (x+j) > data.Length - 1)
                        {
                            break;
                        }

                        var patternBytes = header[j];


                        bool pass = false;

                        for (int y = 0; y < patternBytes.Length; y++)
                        {
                            // A -101 alternative passes when the next 12 bytes are ASCII letters
                            // or digits with a dash at the ninth byte and at least 37 bytes
                            // remain; the position 36 bytes further on becomes startIndex.
                            if (patternBytes[y] == -101)
                            {
                                byte[] buffer = data.Skip((int)x + j).Take(12).ToArray();

                                if (((x+j+36) < data.Length) && IsGuidAsciiValue(buffer))
                                {
                                    startIndex = (int)x+j+36;

                                    pass = true;
                                    break;
                                }

                                
                            }

                            // A -77 alternative accepts any byte at this position.
                            if (patternBytes[y] == -77)
                            {
                                pass = true;
                                break;
                            }

                            if (data[x + j] == patternBytes[y])
                            {
                                pass = true;
                                break;
                            }
                        }

                        if (!pass)
                        {
                            found = false;
                            break;
                        }
                    }

                    if (found)
                    {
                        // The recovered header always begins with the fixed pair {0x55, 1}.
                        recoveredHeader.Add(new long[] {0x55, 1 });

                        // The header is reported two bytes past the match start.
                        oi.HeaderStartIndex = x + 2;


                        if (userVersion == -1)
                        {
                            // The two bytes are reversed on little-endian hosts, so they are read
                            // big-endian: 0x01 0x2C gives 300, which with maxMessageRowId 250
                            // yields entry 1 and with 400 yields entry 2.
                            byte[] buffer = data.Skip(startIndex).Take(2).ToArray();

                            if (BitConverter.IsLittleEndian)
                            {
                                buffer = buffer.Reverse().ToArray();
                            }

                            if (buffer.Length == 2)
                            {
                                int val = BitConverter.ToInt16(buffer, 0);

                                if (val > maxMessageRowId)
                                {
                                    userVersion = 0x01;
                                    recoveredHeader.Add(new long[] { userVersion, 1 });
                                }
                                else
                                {
                                    userVersion = 0x02;
                                    recoveredHeader.Add(new long[] { userVersion, 1 });
                                }
                            }
                            else if (buffer.Length == 1)
                            {
                                // With a single byte left before the end of data the entry
                                // defaults to 1; with none left no second entry is added.
                                userVersion = 0x01;
                                recoveredHeader.Add(new long[] { userVersion, 1 });
                            }
                        }
                        else
                        {
                            recoveredHeader.Add(new long[] { userVersion, 1 });
                        }

                        oi.Valid = true;
                        oi.TablePattern = signature;
                        oi.Header = recoveredHeader;

                        // A match from this pattern replaces the earlier result only if it starts
                        // strictly earlier.
                        if (ret.Valid)
                        {
                            if (oi.HeaderStartIndex >= ret.HeaderStartIndex)
                            {
                                break;
                            }
                            else
                            {
                                ret = oi;
                            }
                        }
                        else
                        {
                            ret = oi;
                        }

                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Expects dashes at indexes 8, 13, 18 and 23 and ASCII letters or digits elsewhere; with
        /// the 12-byte buffer only the dash at index 8 applies, and an empty array returns true.
        /// </summary>
        private bool IsGuidAsciiValue(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (i == 8 || i == 13 || i == 18 || i == 23)
                {
                    if (IsGuidDash(data[i]))
                    {
                        continue;
                    }

                    return false;
                }

                if (IsGuidAscii(data[i]))
                {
                    continue;
                }

                return false;
            }

            return true;
        }

        private bool IsGuidDash(byte p)
        {
            if (p == 45) // -
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any ASCII letter passes, not only hexadecimal ones.
        /// </summary>
        private bool IsGuidAscii(byte p)
        {
            if ((p >= 48 && p <= 57) || // 0-9 
                (p >= 65 && p <= 90) || // A-Z
                (p >= 97 && p <= 122)) // a-z
            {
                return true;
            }

            return false;
        }

        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            // The connection only serves to read the sequence and is disposed before the base scan
            // starts.
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {
                conn.Open();

                using (SQLiteCommand cmd = new SQLiteCommand("SELECT seq FROM sqlite_sequence where name = 'message'", conn))
                {
                    using (SQLiteDataReader sdr = cmd.ExecuteReader())
                    {
                        if (sdr.Read())
                        {
                            // Set before base.DoRecovery so header matching compares against this
                            // database's value; without a row the previous value is kept.
                            maxMessageRowId = sdr.GetInt32("seq");
                        }
                    }
                }
            }

            {
                SQLiteSignature signature = SqLiteTableSignatures.Find("HomeDomain", "sms.db", "MessageGuidAndRowIdConnection");

                TablePatterns = signature.TablePatterns;

                // Run the normal signature finder
                base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

                // Every recovered item is copied to RecoveredFiltered without filtering.
                foreach (MessageGuidRowId messageGuidRowId in Recovered)
                {
                    RecoveredFiltered.Add(messageGuidRowId);
                }                
            }
        }

        #endregion

        #region Implementation of AbstractSQLiteRecoveryFullSearch

        public override void FillModel(long columnIndex, object value, ref MessageGuidRowId messageGuidRowId, SQLiteSignature.TablePattern tablePattern)
        {
            // Only the first mapping for columnIndex is used, and one with another name ends the
            // loop without setting anything; Convert.ToInt64 turns a null value into 0, while
            // value.ToString() needs a non-null value.
            foreach (SQLiteSignature.AttributesMapping attributeMapping in tablePattern.AttributesMappings )
            {

                if (attributeMapping.Column == columnIndex)
                {
                    if (attributeMapping.Name.Equals("RowId"))
                    {
                        messageGuidRowId.RowId = Convert.ToInt64(value);
                        break;
                    }

                    if (attributeMapping.Name.Equals("Guid"))
                    {
                        messageGuidRowId.Guid = value.ToString();
                        break;
                    }

                    

                    break;
                }
            }
        }

        #endregion


    }
}
