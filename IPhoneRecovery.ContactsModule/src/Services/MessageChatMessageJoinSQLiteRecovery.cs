/*
 * Recovers chat-to-message link rows from the raw bytes of sms.db, pairing a chat id with a
 * message id. DoRecovery loads the ChatMessageJoin table patterns and then runs the base recovery
 * pass. FindSQLiteTableHeader finds the earliest byte position that matches any of those patterns.
 * FillModel copies decoded columns into the model through each pattern's column mapping. Only rows
 * whose two ids are both positive move from Recovered to RecoveredFiltered.
 */
using System.Collections.Generic;
using System.Linq;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.Messages;

namespace IPhoneRecovery.ContactsModule.Services
{
    public class MessageChatMessageJoinSQLiteRecovery : AbstractSQLiteRecoveryFullSearch<ChatMessageJoin>
    {
        /// <summary>
        /// Tries every pattern, starting each one at the caller's offset, and returns the header
        /// whose match starts earliest. If TablePatterns is empty it returns null, and if no
        /// pattern matches it returns a header with Valid false.
        /// </summary>
        public override SQLiteTableHeaderInfo FindSQLiteTableHeader(byte[] data, long offsetFromStart)
        {
            long initialOffsetFromStart = offsetFromStart;
            int i = 0;

            SQLiteTableHeaderInfo bestHeaderTable = null;
            while (i < TablePatterns.Count)
            {
                var headerTable = new SQLiteTableHeaderInfo {Valid = false};

                // The first pattern's header also serves as the starting best. If that pattern
                // matches, the comparison below meets the same object, finds the indexes equal and
                // keeps it.
                if (i == 0)
                {
                    bestHeaderTable = headerTable;
                }
                offsetFromStart = initialOffsetFromStart;
                SQLiteSignature.TablePattern tablePattern = TablePatterns.ElementAt(i);
                i++;

                List<int[]> bitFields = tablePattern.Header();

                // Slides a window of bitFields.Count bytes, and the byte at l+j must equal one of
                // the values allowed for position j. For example, with 6 fields and 100 bytes, l
                // runs up to 94.
                for (long l = offsetFromStart; l <= (data.Length - bitFields.Count); l++)
                {
                    if (Sender.CancellationPending)
                    {
                        break;
                    }

                    bool found = true;
                    var header = new List<long[]>();
                    for (int j = 0; j < bitFields.Count; j++)
                    {
                        if (Sender.CancellationPending || (l + j) > (data.Length - 1))
                            break;

                        int[] bitField = bitFields[j];
                        bool ok = false;
                        for (int k = 0; k < bitField.Length; k++)
                        {
                            if (data[(int) (l + j)] == bitField[k])
                            {
                                // Bytes at positions 2 to 4 are recorded as {value, 1} only when
                                // the value is 1 to 4. A matching 0 still passes but is not
                                // recorded, so Header may hold fewer than three entries.
                                if (j == 2 || j == 3 || j == 4)
                                {
                                    byte lenght = data[(int) (l + j)];
                                    if (lenght < 5 && lenght > 0)
                                        header.Add(new long[] {data[(int) (l + j)], 1});
                                }

                                ok = true;
                                break;
                            }
                        }
                        if (!ok)
                        {
                            found = false;
                            break;
                        }
                    }
                    if (found)
                    {
                        headerTable.HeaderStartIndex = l + 2; //+2 to skip chatId and messageId
                        headerTable.Valid = true;
                        headerTable.TablePattern = tablePattern;
                        headerTable.Header = header;

                        // Only the first match of each pattern counts. It replaces the best only
                        // if it starts strictly earlier, so on a tie the earlier pattern wins.
                        if ((bestHeaderTable.Valid) && (headerTable.HeaderStartIndex >= bestHeaderTable.HeaderStartIndex))
                        {
                            break;
                        }

                        bestHeaderTable = headerTable;
                        break;
                    }
                }
            }
            return bestHeaderTable;
        }

        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref System.ComponentModel.BackgroundWorker sender)
        {
            SQLiteSignature sqLiteSignature = SqLiteTableSignatures.Find("HomeDomain", "sms.db", "ChatMessageJoin");

            // The patterns must be set before the base pass, because FindSQLiteTableHeader reads
            // them.
            TablePatterns = sqLiteSignature.TablePatterns;

            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            foreach (var chatMessageJoin in Recovered)
            {
                // A null column value becomes 0 through Convert.ToInt64 and is dropped here.
                if (chatMessageJoin.MessageId > 0 && chatMessageJoin.ChatId > 0)
                {
                    RecoveredFiltered.Add(chatMessageJoin);
                }

            }
        }

        /// <summary>
        /// Uses only the first mapping for columnIndex. A column that is not mapped leaves the
        /// model unchanged.
        /// </summary>
        public override void FillModel(long columnIndex, object value, ref ChatMessageJoin chatHandleJoin, SQLiteSignature.TablePattern tablePattern)
        {
            foreach (var attributesMapping in tablePattern.AttributesMappings)
            {
                if (attributesMapping.Column == columnIndex)
                {
                    if (attributesMapping.Name.Equals("chatId")) chatHandleJoin.ChatId = System.Convert.ToInt64(value);
                    if (attributesMapping.Name.Equals("messageId")) chatHandleJoin.MessageId = System.Convert.ToInt64(value);
                    break;
                }
            }
        }
    }
}
