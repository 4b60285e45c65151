/*
 * Scans a raw byte buffer for a SQLite record header that matches one of the inherited table
 * patterns. Patterns are tried in list order, each scanned from the same starting offset, and the
 * first position that satisfies every header entry wins. The result is a SQLiteTableHeaderInfo
 * with Valid set, HeaderStartIndex two bytes past the match, a fixed two-entry header and the
 * matching pattern. A pattern's scan stops when the inherited Sender reports cancellation, and
 * Valid is false when no pattern matches.
 */
namespace IPhoneRecovery.Infrastructure.Services
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using System.Windows;

    using IPhoneRecovery.Infrastructure.Events;
    using IPhoneRecovery.Infrastructure.Models;
    using IPhoneRecovery.Models;
    using IPhoneRecovery.Models.Contacts;
    using IPhoneRecovery.Util.OS;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Presentation.Events;


    public abstract class AbstractSQLiteRecoveryContactABPersonAndMultiValueConnection<T> : AbstractSQLiteRecoveryFullSearch<T> where T : IRecoveryObject
    {
        public override SQLiteTableHeaderInfo FindSQLiteTableHeader(byte[] data, long offsetFromStart)
        {
            long startOffsetFromStart = offsetFromStart;
            int i = 0;

            SQLiteTableHeaderInfo sqliteTableHeaderInfo = new SQLiteTableHeaderInfo();

            while (i < this.TablePatterns.Count)
            {
                offsetFromStart = startOffsetFromStart;
                SQLiteSignature.TablePattern tablePattern = this.TablePatterns.ElementAt(i);
                i++;
                List<int[]> sqliteHeader = tablePattern.Header();
                // Each header entry covers one byte, so the last candidate start leaves room for
                // all entries.
                for (long j = offsetFromStart; j <= data.Length - sqliteHeader.Count; j++)
                {
                    if (this.Sender.CancellationPending)
                    {
                        break;
                    }

                    bool found = true;
                    List<long[]> searchResult = new List<long[]>();
                    int skip = 1;
                    for (int k = 0; k < sqliteHeader.Count; k++)
                    {
                        if (this.Sender.CancellationPending || j + k > data.Length - 1)
                        {
                            break;
                        }

                        int[] headerValues = sqliteHeader[k];
                        bool v = false;
                        // Each entry is a set of alternatives; the byte at j+k matches if any
                        // alternative accepts it, and the negative values select the special tests
                        // below.
                        for (int q = 0; q < headerValues.Length; q++)
                        {
                            // A -77 alternative decides at once: the position fails if the byte is
                            // 0x27 to 0x2A followed by 0x03 and 0x55, and succeeds otherwise.
                            if (headerValues[q] == -77)
                            {
                                // ABPersonAndMultiValue row id
                                if ((data[j + k] == 0x27 || data[j + k] == 0x28 || data[j + k] == 0x29
                                    || data[j + k] == 0x2A) && data[j + k + 1] == 0x03 && data[j + k + 2] == 0x55)
                                {
                                    break;
                                }
                                else
                                {
                                    v = true;
                                    break;
                                }
                            }

                            if (headerValues[q] == -99)
                            {
                                // A -99 alternative accepts an ASCII uppercase letter or digit;
                                // any other byte moves on to the remaining alternatives.
                                if (!(data[j + k] >= 0x41 && data[j + k] <= 0x5A
                                    || data[j + k] >= 0x30 && data[j + k] <= 0x39))
                                {
                                    continue;
                                }
                                else
                                {
                                    v = true;
                                    break;
                                }
                            }

                            // A -88 alternative accepts any byte, and a byte of 1 to 4 or 9 is
                            // also kept as skip for the second header entry; for example byte 0x03
                            // gives skip 3, otherwise skip stays 1.
                            if (headerValues[q] == -88)
                            {
                                v = true;
                                if (data[j + k] < 0x05 && data[j + k] > 0x0 || data[j + k] == 0x09)
                                {
                                    skip = data[j + k];
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }

                            if (data[j + k] == headerValues[q])
                            {
                                v = true;
                                break;
                            }
                        }

                        if (!v)
                        {
                            found = false;
                            break;
                        }
                    }

                    if (found)
                    {
                        // The reported header is fixed rather than taken from the pattern: {0x55,
                        // 1} then {skip, 1}.
                        searchResult.Add(new [] {0x55L, 0x01L});
                        searchResult.Add(new [] {(long)skip, 0x01L});

                        sqliteTableHeaderInfo.Valid = true;
                        sqliteTableHeaderInfo.HeaderStartIndex = j + 2;
                        sqliteTableHeaderInfo.Header = searchResult;
                        sqliteTableHeaderInfo.TablePattern = tablePattern;
                        
                        return sqliteTableHeaderInfo;                      
                    }
                }
            }

            sqliteTableHeaderInfo.Valid = false;

            return sqliteTableHeaderInfo;
        }
    }
}
