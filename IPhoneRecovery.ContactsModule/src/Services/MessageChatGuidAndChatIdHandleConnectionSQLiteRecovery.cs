/*
 * Recovers rows that link a chat's guid string to a chat row id by scanning raw database bytes for
 * record headers that match the table's signature patterns. DoRecovery first reads the chat
 * table's highest row id into maxChatRowId, then loads the patterns and runs the base recovery.
 * FindSQLiteTableHeader uses maxChatRowId to judge how wide the row-id integer after the guid is,
 * and FillModel copies decoded column values into the model. Afterwards only records whose Guid
 * does not end in '-' are kept in RecoveredFiltered.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SQLite;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Models.Messages;
using System.ComponentModel;

namespace IPhoneRecovery.ContactsModule.Services
{
    public class MessageChatGuidAndChatIdHandleConnectionSQLiteRecovery : AbstractSQLiteRecoveryFullSearch<MessageChatGuidAndChatIdHandleConnection>
    {
        /// <summary>
        /// Highest row id the chat table has handed out, read from sqlite_sequence in DoRecovery;
        /// it keeps its previous value (0 at first) when that table has no 'chat' row. Bytes after
        /// a guid count as a small row id only if they decode to 1..maxChatRowId.
        /// </summary>
        public int maxChatRowId;

        /// <summary>
        /// Tries each table pattern from the caller's offset and returns the header found at the
        /// lowest position, keeping the earlier pattern on ties. When nothing matches, it returns
        /// the first pattern's placeholder with Valid false, and null only when TablePatterns is
        /// empty. The header lists the guid's text serial type and then, unless the guid ran to the
        /// buffer's end, the serial type of the integer after it.
        /// </summary>
        public override SQLiteTableHeaderInfo FindSQLiteTableHeader(byte[] data, long offsetFromStart)
        {
            long fromStart = offsetFromStart;

            var patternInc = 0;
            SQLiteTableHeaderInfo sqliteTableHeaderInfoToReturn = null;
            while (patternInc < TablePatterns.Count)
            {
                var sqliteTableHeaderInfo = new SQLiteTableHeaderInfo { Valid = false };

                if (patternInc == 0)
                    sqliteTableHeaderInfoToReturn = sqliteTableHeaderInfo;

                // Each pattern restarts from the same caller offset, so matches from different
                // patterns are compared by absolute position.
                offsetFromStart = fromStart;

                SQLiteSignature.TablePattern tablePattern = TablePatterns.ElementAt(patternInc);
                patternInc++;

                List<int[]> pattern = tablePattern.Header();
                var patternLength = pattern.Count;

                long dataInc = offsetFromStart;
                var arrayGuidLenght = -1;
                int iKeyPosition;
                int[] auxVal;
                // Finds the position of the guid marker, checking only each key's first
                // alternative; a later marker overwrites an earlier one, and -1 means there is
                // none. A marker at position 10 gives 6, which is later added to the measured run
                // to form the guid's full length.
                for (iKeyPosition = 0; iKeyPosition < pattern.Count; iKeyPosition++)
                {
                    auxVal = pattern[iKeyPosition];

                    if (auxVal[0] == -100) // %lenght%
                    {
                        arrayGuidLenght = iKeyPosition - 4;
                    }

                }

                // Tries every start offset while the whole pattern still fits; the first offset
                // where all keys match ends the scan for this pattern.
                while (dataInc <= data.Length - patternLength)
                {
                    if (Sender.CancellationPending)
                        break;

                    var match = true;
                    var header = new List<long[]>();
                    var chatRowId = -1;
                    // These are the defaults when the pattern has no guid marker: a length of 85,
                    // and a row id of -1, which is worked out after the match.
                    int lenght = 85;
                    long lenghtPosition = 0;
                    bool tooLong = false;
                    int guidLenght = 0;

                    for (var j = 0; j < patternLength; j++)
                    {

                        if (Sender.CancellationPending || dataInc + j > data.Length - 1)
                        {
                            break; // user terminate recovery
                        }

                        var key = pattern[j];
                        var matchk = false;
                        // Each key lists accepted alternatives, either literal byte values or
                        // negative markers for special checks; the first alternative that accepts
                        // the byte sets matchk.
                        for (var k = 0; k < key.Length; k++)
                        {

                            if (key[k] == -100) // %chatGuidAsString%
                            {
                                // Measures the run of guid characters starting here, and
                                // lenghtPosition ends on its last byte. When position 2 gave an
                                // expected length, the run stops once it plus arrayGuidLenght
                                // reaches it: guidLenght 33 with arrayGuidLenght 6 stops after 27
                                // bytes. A run that reaches the buffer's end sets tooLong.
                                var longitud = 0;
                                while (dataInc + j + longitud < data.Length)
                                {
                                    if (IsChatGuidAsciiValue(data[dataInc + j + longitud]))
                                    {
                                        lenghtPosition = dataInc + j + longitud;
                                        longitud++;

                                        if (guidLenght > 0 && longitud + arrayGuidLenght == guidLenght)
                                            break;

                                    }
                                    else
                                    {
                                        break;
                                    }
                                    if (dataInc + j + longitud == data.Length)
                                    {
                                        tooLong = true;
                                    }

                                }

                                if (longitud > 0)
                                {
                                    lenght = longitud;
                                    matchk = true;
                                    break;
                                }
                            }
                            if (key[k] == -77 && data[dataInc + j] > 0) // %any non-zero%
                            {
                                matchk = true;
                                break;
                            }
                            if (key[k] == -99) // %uppercase letter or %number
                            {
                                if ((data[dataInc + j] >= 65 && data[dataInc + j] <= 90) || (data[dataInc + j] >= 48 && data[dataInc + j] <= 57))
                                {
                                    matchk = true;
                                    break;
                                }
                            }
                            // Any non-zero byte matches. It is kept as the row id's serial type
                            // only for 1-4 or 9, the SQLite serial types for 1- to 4-byte integers
                            // and the constant 1; otherwise chatRowId stays -1.
                            if (key[k] == -88 && data[dataInc + j] > 0) // chatId
                            {
                                matchk = true;
                                if ((data[dataInc + j] >= 5 || data[dataInc + j] <= 0) && data[dataInc + j] != 9)
                                    break;
                                chatRowId = data[dataInc + j];
                                break;
                            }
                            if (key[k] == -111) //GuidLenght
                            {
                                if (data[dataInc + j] > 0)
                                {
                                    matchk = true;

                                    // At position 2, a byte of 27..99 is read as the guid's text
                                    // serial type and turned into a byte length with (N-13)/2, so
                                    // 79 gives 33. Other values leave guidLenght at 0, and the
                                    // guid run is then unbounded.
                                    if (j == 2)
                                    {
                                        byte guidLenghtByte = data[dataInc + j];

                                        if (guidLenghtByte >= 27 && guidLenghtByte < 100)
                                            guidLenght = (guidLenghtByte - 13) / 2;
                                    }
                                    break;
                                }
                            }

                            if (data[dataInc + j] == key[k])
                            {
                                // A literal match at position 2 also sets the expected guid length
                                // from the serial type, with no range check: 45 gives 16.
                                if (j == 2)
                                {
                                    byte guidLenghtByte = data[dataInc + j];
                                    if (guidLenghtByte != 0)
                                        guidLenght = (guidLenghtByte - 13) / 2;
                                }
                                matchk = true;
                                break;
                            }

                        }


                        if (!matchk)
                        {
                            match = false;
                            break;
                        }
                    }

                    if (match)
                    {
                        // Rebuilds the guid's text serial type from its total length as
                        // (length*2)+13: a run of 27 with arrayGuidLenght 6 gives 79.
                        if (arrayGuidLenght != -1)
                        {
                            int firstByte = (lenght + arrayGuidLenght) * 2 + 13;
                            header.Add(new long[] { firstByte, 1 });
                        }
                        else
                        {
                            header.Add(new long[] { lenght, 1 });
                        }

                        // A guid that reached the buffer's end has no row id after it, so only the
                        // guid type is returned and the header start moves one byte further.
                        if (!tooLong)
                        {
                            sqliteTableHeaderInfo.HeaderStartIndex = dataInc + 2;

                            if (chatRowId == -1)
                            {
                                // The two bytes after the guid set the row id's serial type. If
                                // they read little-endian as 1..maxChatRowId, the type is 1;
                                // otherwise they are re-read big-endian, where a value up to
                                // maxChatRowId gives type 2 and a larger one gives 1. With
                                // maxChatRowId 10, bytes 05 00 give type 1, while 00 05 read 1280,
                                // then 5, and give type 2. One remaining byte gives type 1; none
                                // adds no entry.
                                byte[] chatRowIdAux = data.Skip((int)lenghtPosition + 1).Take(2).ToArray();
                                if (chatRowIdAux.Length == 2)
                                {
                                    int rowId = BitConverter.ToInt16(chatRowIdAux, 0);
                                    if (rowId > maxChatRowId || rowId < 1)
                                    {
                                        if (BitConverter.IsLittleEndian)
                                            chatRowIdAux = chatRowIdAux.Reverse().ToArray();

                                        rowId = BitConverter.ToInt16(chatRowIdAux, 0);
                                        if (rowId > maxChatRowId)
                                        {
                                            chatRowId = 1;
                                            header.Add(new long[] { chatRowId, 1 });
                                        }
                                        else
                                        {
                                            chatRowId = 2;
                                            header.Add(new long[] { chatRowId, 1 });
                                        }
                                    }
                                    else
                                    {
                                        chatRowId = 1;
                                        header.Add(new long[] { chatRowId, 1 });
                                    }
                                }
                                else if (chatRowIdAux.Length == 1)
                                {
                                    chatRowId = 1;
                                    header.Add(new long[] { chatRowId, 1 });
                                }
                            }
                            else
                            {
                                header.Add(new long[] { chatRowId, 1 });
                            }
                        }
                        else
                        {
                            sqliteTableHeaderInfo.HeaderStartIndex = dataInc + 3;
                        }

                        sqliteTableHeaderInfo.Valid = true;
                        sqliteTableHeaderInfo.TablePattern = tablePattern;
                        sqliteTableHeaderInfo.Header = header;

                        // A later pattern replaces the kept result only if the kept one is invalid
                        // or the new match starts strictly earlier.
                        if (!(sqliteTableHeaderInfoToReturn.Valid && sqliteTableHeaderInfo.HeaderStartIndex >= sqliteTableHeaderInfoToReturn.HeaderStartIndex))
                        {
                            sqliteTableHeaderInfoToReturn = sqliteTableHeaderInfo;
                        }

                        break; // done
                    }

                    dataInc++;
                }
            }

            return sqliteTableHeaderInfoToReturn;
        }

        /// <summary>
        /// Accepts ASCII digits, letters, '+', ';', '@' and '-' as characters of a guid run.
        /// </summary>
        private bool IsChatGuidAsciiValue(byte p)
        {
            if (p >= 48 && p <= 57)
                return true;

            switch (p)
            {
                case 43:
                    return true;
                case 59:
                    return true;
                case 64:
                    return true;
                case 45:
                    return true;
                default:
                    break;
            }

            if ((p >= 65 && p <= 90) || (p >= 97 && p <= 122))
                return true;

            return false;
        }

        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            using (var sqLiteConnection = new SQLiteConnection(ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath)))
            {

                sqLiteConnection.Open();

                // maxChatRowId is read before the base scan because FindSQLiteTableHeader compares
                // candidate row ids against it.
                using (var sqLiteCommand = new SQLiteCommand("SELECT seq FROM sqlite_sequence where name = 'chat'", sqLiteConnection))
                {

                    using (SQLiteDataReader sqLiteDataReader = sqLiteCommand.ExecuteReader())
                    {

                        if (sqLiteDataReader.Read())
                        {

                            maxChatRowId = sqLiteDataReader.GetInt32("seq");

                        }

                    }

                }

            }


            SQLiteSignature sqliteSignature = SqLiteTableSignatures.Find("HomeDomain", "sms.db", "MessageChatGuidAndChatIdHandleConnection");
            TablePatterns = sqliteSignature.TablePatterns;

            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);


            // Records whose Guid ends in '-' are dropped; the rest go to RecoveredFiltered.
            foreach (MessageChatGuidAndChatIdHandleConnection mchci in this.Recovered)
            {

                if (!mchci.Guid.EndsWith("-"))
                {

                    RecoveredFiltered.Add(mchci);

                }

            }

        }

        /// <summary>
        /// Sets the property for the first mapping whose column matches, ignoring other names. For
        /// Guid, Id receives the text after the last ';' when that separator is neither first nor
        /// last: "a;-;b" gives Id "b", while "a;" leaves Id unset.
        /// </summary>
        public override void FillModel(long columnIndex, object value, ref MessageChatGuidAndChatIdHandleConnection messageHandleConnection, SQLiteSignature.TablePattern tablePattern)
        {
            foreach (SQLiteSignature.AttributesMapping attributeMapping in tablePattern.AttributesMappings)
            {
                if (attributeMapping.Column == columnIndex)
                {
                    if (attributeMapping.Name.Equals("RowId"))
                    {
                        messageHandleConnection.RowId = System.Convert.ToInt64(value);
                    }
                    else
                        if (attributeMapping.Name.Equals("Guid"))
                        {
                            messageHandleConnection.Guid = value.ToString();
                            if (!string.IsNullOrEmpty(messageHandleConnection.Guid))
                            {
                                var guidIdSeparatorPosition = messageHandleConnection.Guid.LastIndexOf(';');
                                if (0 < guidIdSeparatorPosition && guidIdSeparatorPosition + 1 < messageHandleConnection.Guid.Length)
                                {
                                    string guidId = messageHandleConnection.Guid.Substring(guidIdSeparatorPosition + 1);
                                    messageHandleConnection.Id = guidId;
                                }
                            }
                        }
                    break;
                }
            }
        }
    }
}
