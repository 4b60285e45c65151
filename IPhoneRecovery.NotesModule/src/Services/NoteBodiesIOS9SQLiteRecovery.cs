/*
 * Scans raw SQLite bytes for record headers that match the ZICNOTEDATA table patterns, and turns
 * the matching records into NoteBody objects. DoRecovery first loads the table signatures into
 * TablePatterns and then runs the base full-search recovery. FindSQLiteTableHeader tries each byte
 * offset against each pattern's header layout. FillModel fills a body's owner and text from
 * decoded column values. The results are then narrowed to bodies whose owning note has no row left
 * in the live table.
 */
namespace IPhoneRecovery.NotesModule.Services
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;

    using IPhoneRecovery.Infrastructure.Models;
    using IPhoneRecovery.Infrastructure.Services;
    using IPhoneRecovery.Models.Notes;
    using IPhoneRecovery.Util;

    public class NoteBodiesIOS9SQLiteRecovery : AbstractSQLiteRecoveryFullSearch<NoteBody>
    {
        /// <summary>
        /// Tries each pattern in TablePatterns order, and for each one each start offset in turn,
        /// and returns the first offset whose bytes fit every header field; otherwise it returns a
        /// header with Valid set to false.
        /// </summary>
        public override SQLiteTableHeaderInfo FindSQLiteTableHeader(byte[] data, long offsetFromStart)
        {
            long initialOffsetFromStart = offsetFromStart;

            int patternCounter = 0;

            var sqliteTableHeader = new SQLiteTableHeaderInfo();
            while (patternCounter < this.TablePatterns.Count)
            {
                // The offset is reset for each pattern, so every pattern scans the same range from
                // the caller's starting point.
                offsetFromStart = initialOffsetFromStart;

               var tablePattern = this.TablePatterns.ElementAt(patternCounter);
                ++patternCounter;

                var tableHeaderPattern = tablePattern.Header();
                // The upper bound stops the scan once fewer bytes remain than the pattern has
                // fields.
                for (long recordIndex = offsetFromStart; recordIndex <= data.Length - tableHeaderPattern.Count; ++recordIndex)
                {
                    if (this.Sender.CancellationPending)
                    {
                        // This ends only the current pattern's scan; each later pattern then
                        // breaks at its first offset, so a cancelled search returns Valid false.
                        break;
                    }

                    var flag = true;
                    var varInts = new System.Collections.Generic.List<long[]>();
                    long columnOffset = 0;
                    for (int fieldIndex = 0; fieldIndex < tableHeaderPattern.Count; ++fieldIndex)
                    {
                        // A field that would start past the last byte fails this offset instead of
                        // reading out of range.
                        if (this.Sender.CancellationPending || recordIndex + columnOffset > data.Length - 1)
                        {
                            flag = false;
                            break;
                        }

                        var patternValues = tableHeaderPattern[fieldIndex];
                        // A positive first pattern value means the record begins with a rowid
                        // varint; this branch consumes pattern fields 0 to 2 together and adds
                        // three entries to varInts.
                        if (fieldIndex == 0 && patternValues[0] > 0)
                        {
                            // Rowid Field
                            var varInt = SQLiteUtils.ParseVarInt(data, recordIndex + columnOffset);
                            sqliteTableHeader.RowId = varInt[0];
                            // Together with the loop's own increment, the two increments here move
                            // the next check to pattern field 3.
                            ++fieldIndex;

                            // Header Offset
                            columnOffset += varInt[1];
                            varInts.Add(new long[] { 0, varInt[1] });
                            ++fieldIndex;

                            // The two bytes after the rowid are each taken as one-byte fields and
                            // are not checked against the pattern.
                            ++columnOffset;
                            varInts.Add(new long[] { 0, 1 });
                            ++columnOffset;
                            varInts.Add(new long[] { 0, 1 });
                        }
                        else if (fieldIndex == 0)
                        {
                            // Without a rowid, the first byte is skipped unchecked as a one-byte
                            // field.
                            ++columnOffset;
                            varInts.Add(new long[] { 0, 1 });

                        }
                        else
                        {
                            // varInt[0] is the decoded value, compared below as the column's
                            // serial type, and varInt[1] is its length in bytes, which moves
                            // columnOffset to the next field.
                            var varInt = SQLiteUtils.ParseVarInt(data, recordIndex + columnOffset);
                            varInts.Add(varInt);

                            // Column Offset
                            columnOffset += varInt[1];
                            
                            patternValues = tableHeaderPattern[fieldIndex];
                            var match = false;
                            for (var i = 0; i < patternValues.Length; ++i)
                            {
                                // -1 accepts any serial type of 12 or more, which covers SQLite
                                // blob and text codes; -2 needs 13 or more, so a type of 12 (an
                                // empty blob) fails it.
                                if (patternValues[i] == -1 || patternValues[i] == -2)
                                {
                                    if (patternValues[i] == -1 && varInt[0] >= 12)
                                    {
                                        match = true;
                                        break;
                                    }

                                    if (patternValues[i] == -2 && varInt[0] >= 13)
                                    {
                                        match = true;
                                        break;
                                    }
                                }

                                // Values below -2 set a lower bound that is not itself included:
                                // -5 matches serial types 6 and up, but not 5.
                                if (patternValues[i] < -2 && patternValues[i] * -1 < varInt[0])
                                {
                                    match = true;
                                    break;
                                }

                                if (patternValues[i] == varInt[0])
                                {
                                    match = true;
                                    break;
                                }
                            }

                            if (!match)
                            {
                                flag = false;
                                break;
                            }
                        }
                    }

                    // Every field matched, so the header records where it starts, the parsed
                    // entries and the pattern that fit.
                    if (flag)
                    {
                        sqliteTableHeader.Valid = true;
                        sqliteTableHeader.HeaderStartIndex = recordIndex;
                        sqliteTableHeader.Header = varInts;
                        sqliteTableHeader.TablePattern = tablePattern;
                        return sqliteTableHeader;
                    }
                }
            }

            sqliteTableHeader.Valid = false;
            return sqliteTableHeader;
        }

        /// <summary>
        /// Looks for the gzip magic bytes with the deflate method (8) and zero flags, mtime and
        /// extra flags. The array needs at least 9 bytes or the indexing throws.
        /// </summary>
        private bool IsGzipHeaderValue(byte[] data)
        {
            if (data[0] == 0x1f && data[1] == 0x8b && data[2] == 8 && data[3] == 0 && data[4] == 0 && data[5] == 0
                && data[6] == 0 && data[7] == 0 && data[8] == 0)
            {
                return true;
            }
            return false;
        }

        public override void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            var connectionString = this.ConnectionStringForSQLiteConnection(sqliteDatabaseFileFullPath);

            using (var connection = new System.Data.SQLite.SQLiteConnection(connectionString))
            {
                connection.Open();

                // The reader is opened but never read; if the table is missing, the query throws
                // before TablePatterns is set.
                using (var cmdLoadLegacyDataEntries = new System.Data.SQLite.SQLiteCommand("SELECT * FROM ZICNOTEDATA", connection))
                using (var reader = cmdLoadLegacyDataEntries.ExecuteReader())
                {
                    // TablePatterns must be set before the base recovery runs, because
                    // FindSQLiteTableHeader walks it.
                    var pattern = AbstractSQLiteRecovery<NoteBody>.SqLiteTableSignatures.Find("HomeDomain", "notes.sqlite", "ZICNOTEDATA");
                    this.TablePatterns = pattern.TablePatterns;
                }
            }
            base.DoRecovery(sqliteDatabaseFileFullPath, ref sender);

            // Keeps the bodies whose note has no live body left.
            using (var connection = new System.Data.SQLite.SQLiteConnection(connectionString))
            {
                connection.Open();
                // Each recovered body gets its own parameterised query on its Owner, so the cost
                // grows with the number of bodies.
                foreach (var noteBody in Recovered)
                {
                    using (var filterCommand = new System.Data.SQLite.SQLiteCommand("SELECT Z_PK FROM ZICNOTEDATA WHERE ZNOTE=@ZNOTE", connection))
                    {
                        filterCommand.Parameters.AddWithValue("@ZNOTE", noteBody.Owner);
                        using (var filterReader = filterCommand.ExecuteReader())
                        {
                            // If no live row references this note, the carved body is the only
                            // copy left, and it is kept.
                            if (!filterReader.Read())
                            {
                                RecoveredFiltered.Add(noteBody);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the first mapping whose Column equals columnIndex is used; every path through it
        /// ends in a break.
        /// </summary>
        public override void FillModel(long columnIndex, object value, ref NoteBody noteBody, SQLiteSignature.TablePattern tablePattern)
        {
            foreach (var attributesMapping in tablePattern.AttributesMappings)
            {
                if (attributesMapping.Column == columnIndex)
                {
                    if (attributesMapping.Name.Equals("ZNOTE"))
                    {
                        // Unboxing needs value to be a boxed int; a boxed long or any other type
                        // throws InvalidCastException.
                        noteBody.Owner = (long)((int)value);
                        break;
                    }

                    // Mappings other than ZNOTE and ZDATA leave the body unchanged.
                    if (!attributesMapping.Name.Equals("ZDATA"))
                    {
                        break;
                    }

                    var data = (byte[])value;
                    // Null data, and data of 20 bytes or fewer, is skipped before decompression is
                    // tried.
                    if (data == null || data.Length <= 20)
                    {
                        break;
                    }
                    // The blob is gunzipped and parsed into a note, but only its NoteTitle is used
                    // as the body text; a null title gives empty content.
                    var decompress = GZipUtils.Decompress(data);
                    var note = notes.Note.ParseFrom(decompress);
                    var contentValue = string.Empty;
                    var noteTitle = note.NoteData.NoteContent.NoteTitle;
                    if (noteTitle != null)
                    {
                        contentValue = noteTitle;
                    }

                    noteBody.Content = contentValue.ToString();
                    // A crude conversion to plain text: "<div>Hi&nbsp;there</div>" becomes "\nHi
                    // there " (a newline, then a trailing space). Other tags stay in the text.
                    var noteBodyPlainContent = noteBody.Content.Replace("<div>", "\n").Replace("&nbsp;", " ").Replace("</div>", " ").Replace("<br>", "\n");
                    noteBody.PlainContent = noteBodyPlainContent;
                    break;
                }
            }
        }
    }
}
