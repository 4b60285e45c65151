/*
 * Recovers chat-to-handle join rows by finding the join table's record headers in raw database
 * bytes. DoRecovery loads the join table's signature patterns and runs the base recovery.
 * FindSQLiteTableHeader gives each header two integer columns with the same serial type, and
 * FillModel stores the decoded values as ChatId and HandleId. Only records with both ids above
 * zero reach RecoveredFiltered.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using IPhoneRecovery.Infrastructure.Database;
using IPhoneRecovery.Infrastructure.Models;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models.Messages;
using System.ComponentModel;

namespace IPhoneRecovery.ContactsModule.Services
{
    public class MessageChatHandleJoinSQLiteRecovery : AbstractSQLiteRecoveryFullSearch<ChatHandleJoin>
    {
        /// <summary>
        /// Tries each pattern from the same start offset and returns the match at the lowest
        /// position, keeping the earlier pattern on ties. When nothing matches, it returns the
        /// first pattern's placeholder with Valid false.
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

                offsetFromStart = fromStart;

                SQLiteSignature.TablePattern tablePattern = TablePatterns.ElementAt(patternInc);
                patternInc++;

                List<int[]> pattern = tablePattern.Header();

                Int64 dataInc = offsetFromStart;

                while (dataInc <= data.Length - pattern.Count)
                {
                    if (Sender.CancellationPending)
                        break;

                    var match = true;
                    var header = new List<long[]>();

                    // The id serial type defaults to 1, a 1-byte integer, unless position 4
                    // supplies another.
                    var chatId = 1;

                    for (var j = 0; j < pattern.Count; j++)
                    {

                        if (Sender.CancellationPending || dataInc + j > data.Length - 1)
                        {
                            break; // user terminate recovery
                        }

                        var key = pattern[j];
                        var matchk = false;
                        for (var k = 0; k < key.Length; k++)
                        {
                            // -77 accepts any byte, zero included, and is checked before literals,
                            // so a position matched this way never sets chatId.
                            if (key[k] == -77) // %any%
                            {
                                matchk = true;
                                break;
                            }
                            if (data[dataInc + j] == key[k])
                            {
                                // A literal match at position 4 with a value of 1..4 becomes the
                                // serial type of both id columns (a 1- to 4-byte integer); any
                                // other value keeps the default.
                                if (j == 4)
                                {
                                    byte chatIdKey = data[dataInc + j];
                                    if (chatIdKey < 5 && chatIdKey > 0)
                                        chatId = data[dataInc + j];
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
                        
                        // Both columns get the same serial type, so byte 2 at position 4 yields
                        // two 2-byte integers; HeaderStartIndex points three bytes past the match
                        // start.
                        header.Add(new long[] { chatId, 1 });
                        header.Add(new long[] { chatId, 1 });

                        sqliteTableHeaderInfo.HeaderStartIndex = dataInc + 3;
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

        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            SQLiteSignature sqliteSignature = SqLiteTableSignatures.Find("HomeDomain", "sms.db", "ChatHandleJoin");
            TablePatterns = sqliteSignature.TablePatterns;

            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            // Joins with a zero or negative chat or handle id are dropped.
            foreach (ChatHandleJoin cha in this.Recovered)
            {
                if (cha.HandleId > 0 && cha.ChatId > 0)
                {
                    RecoveredFiltered.Add(cha);
                }
            }
        }

        /// <summary>
        /// Converts the value to Int64 for the first mapping on this column named chatId or
        /// handleId; other names leave the model unchanged.
        /// </summary>
        public override void FillModel(long columnIndex, object value, ref ChatHandleJoin chatHandleJoin, SQLiteSignature.TablePattern tablePattern)
        {
            foreach (SQLiteSignature.AttributesMapping attributeMapping in tablePattern.AttributesMappings)
            {
                if (attributeMapping.Column == columnIndex)
                {
                    if (attributeMapping.Name.Equals("chatId"))
                    {
                            chatHandleJoin.ChatId = System.Convert.ToInt64(value);
                    }
                    else
                        if(attributeMapping.Name.Equals("handleId"))
                        {
                            chatHandleJoin.HandleId = System.Convert.ToInt64(value);
                        }

                    break;
                }
            }
        }

    }
}
