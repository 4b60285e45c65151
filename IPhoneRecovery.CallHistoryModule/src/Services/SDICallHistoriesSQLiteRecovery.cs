/*
 * Carves call records out of the raw bytes of a SQLite database file by scanning every offset,
 * regardless of table structure. Recover reads the whole file into memory and slides an index
 * across it. At each offset it tests a few bytes against the header shape expected of a call row.
 * On a match it decodes twelve column type codes, then the column bodies that follow, into a
 * CallHistory flagged Recovered. huffman_check and huffman_calc read multi-byte type codes,
 * getDataType turns a code into a type name and a body size, and big_endian reads integer bodies.
 * Results build up in TCallHistory, which each call clears first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection.Emit;
using System.Text;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.CallHistory;
using IPhoneRecovery.Util;
using IPhoneRecovery.Util.Sqlite;

namespace IPhoneRecovery.CallHistoryModule.Services
{
    public class SDICallHistoriesSQLiteRecovery
    {
        /// <summary>
        /// Output list. It is cleared at the start of each Recover and filled in file order, so it
        /// holds only the latest call's results.
        /// </summary>
        public List<IPhoneRecovery.Models.CallHistory.CallHistory> TCallHistory = new List<CallHistory>();
        private long length;
        /// <summary>
        /// Whole-file buffer, held only while Recover runs; the finally block drops it.
        /// </summary>
        private byte[] bytes;
        public void Recover(string sqliteDatabaseFileFullPath, ref BackgroundWorker worker)
        {
        
            int index = 0;
            TCallHistory.Clear();
            try
            {
                // FileShare.Read lets other handles open the file for reading at the same time,
                // but not for writing.
                using (var fs = new FileStream(sqliteDatabaseFileFullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (fs != null)
                    {

                        using (var binaryReader = new BinaryReader(fs))
                        {
                            fs.Seek(0, SeekOrigin.Begin);
                        
                            length = fs.Length;
                            // The length is cast to int, so the whole file must fit in a single
                            // byte array.
                            bytes = binaryReader.ReadBytes((int)length);
                        }
                       
                        fs.Close();
                    }
                  
                    // The scan stops 100 bytes before the end, so the fixed-offset header tests
                    // below stay inside the array.
                    const int minSearch = 100;
                    int tableHuffmanSize = 2;
                    int dateHuffmanSize = 3;
                    int durationHuffmanSize = 4;
                    int flagHuffmanSize = 5;
                    int huffmanSize;
                    while (index < length - minSearch)
                    {
                    

                        // Length of the type code at index+1, the first column. When that code
                        // spans several bytes, every later header byte sits that much further on.
                        // For example, a two-byte first code moves the tested offsets from 2, 3
                        // and 5 to 3, 4 and 6.
                        huffmanSize = huffman_check(index + 1, bytes);
                        if (huffmanSize > 1)
                        {
                        
                            tableHuffmanSize = huffmanSize + 1;
                            dateHuffmanSize = tableHuffmanSize + 1;
                            durationHuffmanSize = dateHuffmanSize + 1;
                            flagHuffmanSize = durationHuffmanSize + 1;
                         
                        }
                        else
                        {
                            tableHuffmanSize = 2;
                            dateHuffmanSize = 3;
                            durationHuffmanSize = 4;
                            flagHuffmanSize = 5;
                        }
                       

                        // The second column's type code must be 4, which getDataType reads as a
                        // four-byte integer.
                        if (bytes[index + tableHuffmanSize] == 4)
                        {
                            // The third code must be 8 (the constant 0), 1 or 2 (a one- or
                            // two-byte integer).
                            if (bytes[index + dateHuffmanSize] == 8 || bytes[index + dateHuffmanSize] == 1 || bytes[index + dateHuffmanSize] == 2)
                            {
                                // The fifth code must be 8, 1 or 9: the constant 0, a one-byte
                                // integer, or the constant 1.
                                if (bytes[index + flagHuffmanSize] == 8 || bytes[index + flagHuffmanSize] == 1 || bytes[index + flagHuffmanSize] == 9)
                                {
                                    int typesStart = index + 1;

                                    //Grab all datatypes first;
                                    List<String> dataTypes = new List<String>();
                                    List<String> dataTypeSizes = new List<String>();
                                    // Exactly twelve type codes are decoded. TotalDataSize counts
                                    // header bytes and grows by the extra bytes of each multi-byte
                                    // code, so the loop still ends after the twelfth code.
                                    int TotalDataSize = 12;
                                    for (int i = 0; i < TotalDataSize; i++)
                                    {
                                        String[] results = new String[] { "", "" };
                                        huffmanSize = huffman_check(typesStart + i, bytes);
                                        if (huffmanSize > 1)
                                        {
                                            TotalDataSize += (huffmanSize) - 1;
                                            // For example, bytes 81 05 give 1·128 + 5 = 133, which
                                            // getDataType reads as TEXT of (133 − 13) / 2 = 60
                                            // bytes.
                                            int ser = huffman_calc(typesStart + i, huffmanSize, bytes);
                                            results = getDataType(ser);
                                            // Skips the continuation bytes just consumed; the
                                            // loop's i++ then moves on to the next code.
                                            i += huffmanSize - 1;
                                        }
                                        else
                                        {
                                            results = getDataType(bytes[typesStart + i]);
                                        }
                                        dataTypes.Add(results[0]);
                                        dataTypeSizes.Add(results[1]);

                                    }

                                    // Bodies start right after the last type byte, i.e. after the
                                    // byte at index and the TotalDataSize type bytes. With twelve
                                    // one-byte codes, index moves forward by 13.
                                    index = index + TotalDataSize + 1;//Move index to data pool

                                    // Duration starts at 0, so a record whose third column is a
                                    // constant or is never reached still has a value.
                                    Models.CallHistory.CallHistory CR = new Models.CallHistory.CallHistory() { Recovered = true, Duration=0 };

                                    //data grab next
                                   
                                    for (int i = 0; i < dataTypeSizes.Count; i++)
                                    {
                                        // Bodies are consumed in header order, so after the
                                        // advance below, column i's bytes span from index − size
                                        // up to index.
                                        int size = int.Parse(dataTypeSizes[i]);
                                        String type = dataTypes[i];

                                        index = index + size;
                                        // A body that runs past the end stops decoding. The partly
                                        // filled record is still added below.
                                        if (index > length)
                                        {
                                            break;
                                        }


                                        // Constant codes carry no body, and only the fourth column
                                        // copies its constant into Flags. BLOB and UNKNOWN types
                                        // match no branch, so their bodies are stepped over
                                        // unread.
                                        if (type == "0" || type == "1")
                                        {
                                   
                                            //no need to grab it, just set value true/false
                                            if (i == 3)//Flags
                                            {
                                                CR.Flags = type == "1" ? 1 : 0;
                                             
                                            }
                                        }
                                        else if (type == "FLOAT")
                                        {
                                            //current no use, skip
                                        }
                                        else if (type == "INTEGER")
                                        {

                                         
                                            // The second column is decoded as a date only when it
                                            // is a four-byte integer; any other size leaves Date
                                            // unset.
                                            if (i == 1 && size == 4)//Date
                                            {

                                                // Flip byte order for C#
                                                byte[] numArr = new byte[4];
                                                // On a little-endian machine, BitConverter reads the
                                                // copied bytes in reverse, and the swap below
                                                // restores their big-endian value. For example,
                                                // bytes 00 00 01 00 read as 65536 and swap to 256.
                                                Array.Copy(bytes, (index - size), numArr, 0, size);
                                                int num = BitConverter.ToInt32(numArr, 0);
                                                num = ((num & 0xFF) << 24) + ((num & 0xFF00) << 8) + ((num & 0xFF0000) >> 8) + ((num >> 24) & 0xFF);
                                                DateTime? dateTime = DateUtils.ConvertFromUnixTimestampToDateTime(Convert.ToDouble(num));
                                                if (dateTime != null)
                                                {
                                                    CR.Date = DateUtils.DateTimeToString(dateTime.Value);
                                                }
                                            }

                                            else if (i == 2)//Duration
                                            {
                                                // Duration, flags and contact id are read big-endian
                                                // at whatever size their type code gave.
                                                CR.Duration = big_endian((index - size), size, bytes);
                                                
                                            }

                                            else if (i == 3)//Flags
                                            {
                                                CR.Flags = big_endian((index - size), size, bytes);
                                            }

                                            else if (i == 4)//Contact id
                                            {
                                                CR.ContactRowId = big_endian((index - size), size, bytes);
                                               
                                            }
                                        }
                                        else if (type == "NULL" || type == "RESERVED")
                                        {
                                            //no need to grab it
                                        }
                                        else if (type == "TEXT")
                                        {
                                            try
                                            {

                                                // Text bodies are decoded as UTF-8. The first,
                                                // seventh and eighth columns become Address,
                                                // MobileCountryCode and MobileNetworkCode; other
                                                // text columns are ignored, and decoding errors are
                                                // swallowed.
                                                string text = Encoding.UTF8.GetString(bytes, (index - size), size);
                                                if (i == 0)
                                                {
                                                    CR.Address = text;
                                                }
                                                else if (i == 6)
                                                {
                                                    CR.MobileCountryCode = text;
                                                }
                                                else if (i == 7)
                                                {
                                                    CR.MobileNetworkCode = text;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }

                                    }

                                    // The record is added even when some of its columns were not
                                    // decoded.
                                    TCallHistory.Add(CR);
                                    // The continue skips index++ because index already sits past
                                    // the record's bodies, so scanning resumes right after this
                                    // record.
                                    continue;
                                }
                            }
                        }
                        // No match at this offset, so the scan moves on by one byte.
                        index++;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Drops the buffer whether the scan finished or threw. Any exception, including a
                // read past the array end, ends the scan silently and keeps the records already
                // added.
                bytes = null;
            }
        }


        /// <summary>
        /// Maps a type code to a pair of strings: a type name and a body size in bytes, which
        /// Recover parses back with int.Parse. The codes follow SQLite's record serial types; for
        /// example, 5 gives INTEGER of 6 bytes.
        /// </summary>
        private String[] getDataType(int value)
        {
            switch (value)
            {
                //Null Value
                case 0:
                    return new String[] { "NULL",  "0" };

                //Data Size 1
                case 1:
                    return new String[] { "INTEGER", "1" };

                //Data Size 2
                case 2:
                    return new String[] { "INTEGER", "2" };

                //Data Size 3
                case 3:
                    return new String[] { "INTEGER",  "3" };

                //Data Size 4
                case 4:
                    return new String[] { "INTEGER",  "4" };

                //Data Size 6
                case 5:
                    return new String[] { "INTEGER", "6" };

                //Data Size 8
                case 6:
                    return new String[] { "INTEGER", "8" };

                //Data Size 8
                case 7:
                    return new String[] { "FLOAT", "8" };

                //Data Size 0
                case 8:
                    // Codes 8 and 9 have no body; the type name itself carries the constant 0 or
                    // 1.
                    return new String[] { "0", "0" };

                //Data Size 0
                case 9:
                    return new String[] { "1", "0" };
                case 10:
                    return new String[] { "RESERVED", "0" };
                case 11:
                    return new String[] { "RESERVED", "0" };

                default:

                    //For BLOBS & TEXT - Value >= 12 AND Divisible by 2
                    if (value >= 12 && value % 2 == 0)
                    {
                        return new String[] { "BLOB", "" + (value - 12) / 2 };
                    }

                    //For BLOBS & TEXT - Value > 12 AND NOT Divisible by 2
                    else if (value > 12 && value % 2 != 0)
                    {
                        return new String[] { "TEXT", "" + (value - 13) / 2 };
                    }

                    else
                    {
                        return new String[] { "UNKNOWN", "0" };
                    }
            }

        }


        /// <summary>
        /// Reads length bytes from start as a big-endian integer. For example, bytes 01 2C give
        /// 0x2C + (0x01 &lt;&lt; 8) = 300. With length 4, a first byte of 0x80 or more yields a
        /// negative int.
        /// </summary>
        private int big_endian(int start, int length, byte[] bytes)
        {
            int val = 0;
            // The last byte is least significant; the loop adds each earlier byte shifted 8 bits
            // further for each position it stands from the end.
            val = bytes[start + length - 1];
            for (int x = length; x > 1; x--)
            {
                val += (int)((long)bytes[start + length - x] << ((x - 1) * 8));
            }
            return val;
        }


        /// <summary>
        /// Combines a multi-byte type code. The last byte counts as is, and each earlier byte adds
        /// its value minus 0x80, times 128 for each position from the end. For example, 81 81 05
        /// gives 1·16384 + 1·128 + 5 = 16517.
        /// </summary>
        private int huffman_calc(int start, int length, byte[] bytes)
        {
            int val = bytes[start + length - 1];
            for (int x = 1; x <= length - 1; x++)
            {
                val += (int)((bytes[start + x - 1] - 0x80) * Math.Pow((0x80), (length - x)));
            }
            return val;
        }

        /// <summary>
        /// Returns how many bytes the code at start occupies: one plus the number of consecutive
        /// bytes above 0x80. A byte of exactly 0x80 ends the code, so 81 05 gives 2 and 05 gives 1.
        /// Running off the array throws, which ends the scan through Recover's catch.
        /// </summary>
        private int huffman_check(int start, byte[] bytes)
        {
            int length = 1;
            while (bytes[start + length - 1] > 0x80)
            {
                length++;
            }
            return length;
        }
    }
}
