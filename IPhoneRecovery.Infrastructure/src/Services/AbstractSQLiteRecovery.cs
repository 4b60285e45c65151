namespace IPhoneRecovery.Infrastructure.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;

    using IPhoneRecovery.Infrastructure.Models;
    using IPhoneRecovery.Models;

    /// <summary>
    /// Recovers deleted rows of one table from a SQLite database file. Record headers that match
    /// one of TablePatterns are looked for in the free space of the file (freelist pages, and the
    /// unallocated space and freeblocks of b-tree pages); each column is decoded by its serial type
    /// and handed to FillModel, and every distinct item goes to Recovered. Subclasses set
    /// TablePatterns, call DoRecovery here, then keep in RecoveredFiltered what is not live.
    /// </summary>
    public abstract class AbstractSQLiteRecovery<T> where T : IRecoveryObject
    {
        private Encoding textEncoding = Encoding.UTF8;

        /// <summary>
        /// TablePatterns parsed, and for which list.
        /// </summary>
        private List<List<int[]>> patternHeaders;

        private List<SQLiteSignature.TablePattern> patternHeadersSource;

        /// <summary>
        /// The signatures shipped with this assembly; the same instance for every T.
        /// </summary>
        public static SQLiteTableSignatures SqLiteTableSignatures
        {
            get { return SQLiteTableSignaturesResource.Signatures.Value; }
        }

        public List<SQLiteSignature.TablePattern> TablePatterns { get; set; }

        public List<T> Recovered { get; } = new List<T>();

        public List<T> RecoveredFiltered { get; } = new List<T>();

        public BackgroundWorker Sender { get; set; }

        public string ConnectionStringForSQLiteConnection(string sqliteDatabaseFileFullPath)
        {
            return "data source=" + sqliteDatabaseFileFullPath;
        }

        /// <summary>
        /// Sets on item the value of column columnIndex (never called for NULL). Integers of up to
        /// 24 bits come as Int32; 32-bit ones (dates in whole seconds) as Double, which the date
        /// branches of every carver read; 48 and 64-bit ones as Int64, floats as Double, text as
        /// String and BLOBs as byte[]. An exception drops the record.
        /// </summary>
        public abstract void FillModel(long columnIndex, object value, ref T item, SQLiteSignature.TablePattern tablePattern);

        public virtual void DoRecovery(string sqliteDatabaseFileFullPath, ref BackgroundWorker sender)
        {
            Sender = sender;
            Recovered.Clear();
            RecoveredFiltered.Clear();

            byte[] data;
            using (var stream = new FileStream(sqliteDatabaseFileFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                data = new byte[stream.Length];
                stream.ReadExactly(data, 0, data.Length);
            }

            foreach (byte[] area in SearchAreas(data, ReadHeader(sqliteDatabaseFileFullPath, data)))
            {
                long offset = 0;
                while (!Sender.CancellationPending)
                {
                    SQLiteTableHeaderInfo info = FindSQLiteTableHeader(area, offset);
                    if (info == null || !info.Valid)
                    {
                        break;
                    }

                    // Records may overlap: a cell written over the end of an older one.
                    AddRecord(area, info);
                    offset = Math.Max(info.HeaderStartIndex + 1, offset + 1);
                }
            }
        }

        /// <summary>
        /// Finds the first record at or after offsetFromStart whose header matches a table pattern:
        /// exactly one serial type per pattern column, each accepted by its codes (n >= 0: serial
        /// type n; -1: BLOB or TEXT; -2: TEXT; below -2: serial type above -n).
        /// </summary>
        public virtual SQLiteTableHeaderInfo FindSQLiteTableHeader(byte[] data, long offsetFromStart)
        {
            if (patternHeadersSource != TablePatterns)
            {
                patternHeaders = TablePatterns.Select(p => p.Header()).ToList();
                patternHeadersSource = TablePatterns;
            }

            List<List<int[]>> patterns = patternHeaders;
            int[] longestFirst = Enumerable.Range(0, patterns.Count).OrderByDescending(i => patterns[i].Count).ToArray();
            for (long q = offsetFromStart; q < data.Length + 4 && !Sender.CancellationPending; q++)
            {
                // A freed cell at q - 4 is taken only when no intact header starts up to its serial types.
                SQLiteTableHeaderInfo info = (q < data.Length ? HeaderAt(data, q, patterns) : null)
                    ?? (q - 4 >= offsetFromStart ? FreedCellHeaderAt(data, q - 4, patterns, longestFirst) : null);
                if (info != null)
                {
                    return info;
                }
            }

            return new SQLiteTableHeaderInfo { Valid = false };
        }

        /// <summary>
        /// The parts of the file searched: whole freelist pages, and the unallocated space and the
        /// freeblocks of every b-tree page.
        /// </summary>
        internal virtual List<byte[]> SearchAreas(byte[] data, SQLiteHeader sqliteHeader)
        {
            var areas = new List<byte[]>();
            long pageSize = sqliteHeader.PageSize;
            if (sqliteHeader.Signature != "SQLite format 3" || pageSize < 512 || (pageSize & (pageSize - 1)) != 0)
            {
                return areas;
            }

            // Freelist page -> bytes at its start that are no old content. Trunk pages: next
            // trunk, leaf count, leaf page numbers.
            var freePages = new Dictionary<long, long>();
            long trunk = sqliteHeader.PageNumberOfFirstFreelistTrunkPage;
            while (trunk > 0 && trunk <= sqliteHeader.NumberOfPages && !freePages.ContainsKey(trunk))
            {
                long trunkStart = (trunk - 1) * pageSize;
                long leaves = Math.Min(ReadBigEndian(data, trunkStart + 4, 4), pageSize / 4 - 2);
                freePages[trunk] = 8 + 4 * leaves;
                for (long i = 0; i < leaves; i++)
                {
                    freePages.TryAdd(ReadBigEndian(data, trunkStart + 8 + 4 * i, 4), 0);
                }

                trunk = ReadBigEndian(data, trunkStart, 4);
            }

            for (long page = 1; page <= sqliteHeader.NumberOfPages; page++)
            {
                long start = (page - 1) * pageSize;
                long header = start + (page == 1 ? 100 : 0);
                byte type = data[header];
                if (freePages.TryGetValue(page, out long used))
                {
                    areas.Add(Area(data, start + used, pageSize - used));
                }
                else if (type == 2 || type == 5 || type == 10 || type == 13)
                {
                    // Unallocated: between the cell pointer array and the cell content area.
                    long contentStart = ReadBigEndian(data, header + 5, 2);
                    contentStart = start + (contentStart == 0 ? 65536 : contentStart);
                    long unallocated = header + (type == 2 || type == 5 ? 12 : 8) + 2 * ReadBigEndian(data, header + 3, 2);
                    if (unallocated < contentStart && contentStart <= start + pageSize)
                    {
                        areas.Add(Area(data, unallocated, contentStart - unallocated));
                    }

                    // Freeblocks: next freeblock offset, size, then what is left of the freed cells.
                    long block = ReadBigEndian(data, header + 1, 2);
                    for (int n = 0; block > 0 && block + 4 <= pageSize && n < pageSize / 4; n++)
                    {
                        long size = ReadBigEndian(data, start + block + 2, 2);
                        if (size < 4 || block + size > pageSize)
                        {
                            break;
                        }

                        areas.Add(Area(data, start + block, size));
                        block = ReadBigEndian(data, start + block, 2);
                    }
                }
            }

            return areas;
        }

        private SQLiteHeader ReadHeader(string sqliteDatabaseFileFullPath, byte[] data)
        {
            var sqliteHeader = new SQLiteHeader { SqliteDatabaseFileFullPath = sqliteDatabaseFileFullPath };
            textEncoding = Encoding.UTF8;
            if (data.Length < 100)
            {
                return sqliteHeader;
            }

            sqliteHeader.Signature = Encoding.ASCII.GetString(data, 0, 15);
            sqliteHeader.PageSize = (int)ReadBigEndian(data, 16, 2);
            if (sqliteHeader.PageSize == 1)
            {
                sqliteHeader.PageSize = 65536;
            }

            sqliteHeader.NumberOfPages = (int)ReadBigEndian(data, 28, 4);
            if (sqliteHeader.PageSize > 0 && (sqliteHeader.NumberOfPages <= 0 || sqliteHeader.SqliteDatabaseSizeInBytes() > data.Length))
            {
                sqliteHeader.NumberOfPages = data.Length / sqliteHeader.PageSize;
            }

            sqliteHeader.PageNumberOfFirstFreelistTrunkPage = (int)ReadBigEndian(data, 32, 4);
            sqliteHeader.TotalNumberOfFreelistPagesBytestotalNumberOfFreelistPages = (int)ReadBigEndian(data, 36, 4);
            sqliteHeader.HighestNumberedRootPageNumber = (int)ReadBigEndian(data, 52, 4);
            sqliteHeader.IsAutoVacuum = sqliteHeader.HighestNumberedRootPageNumber != 0;
            if (data[59] == 2)
            {
                textEncoding = Encoding.Unicode;
            }
            else if (data[59] == 3)
            {
                textEncoding = Encoding.BigEndianUnicode;
            }

            return sqliteHeader;
        }

        /// <summary>
        /// Decodes the record body after info's header, fills a new item and adds it to Recovered
        /// unless an equal one is there.
        /// </summary>
        private void AddRecord(byte[] data, SQLiteTableHeaderInfo info)
        {
            long bodyStart = info.HeaderStartIndex + info.Header.Sum(h => h[1]);
            long position = bodyStart;
            var values = new object[info.Header.Count];
            for (int column = 0; column < values.Length; column++)
            {
                long serialType = info.Header[column][0];
                long length = SerialTypeLength(serialType);
                if (length < 0 || position < 0 || position + length > data.Length)
                {
                    return;
                }

                values[column] = ReadValue(data, position, serialType, length);
                position += length;
            }

            // A record of NULLs and constants only carries nothing: header-like bytes elsewhere.
            if (position == bodyStart)
            {
                return;
            }

            T item = Activator.CreateInstance<T>();
            item.RowId = info.RowId;
            item.Recovered = true;
            try
            {
                for (int column = 0; column < values.Length; column++)
                {
                    if (values[column] != null)
                    {
                        FillModel(column, values[column], ref item, info.TablePattern);
                    }
                }
            }
            catch (Exception)
            {
                // Values that do not fit the model: not a record of this table.
                return;
            }

            if (!Recovered.Any(r => r.IsEqual(item)))
            {
                Recovered.Add(item);
            }
        }

        private object ReadValue(byte[] data, long position, long serialType, long length)
        {
            switch (serialType)
            {
                case 0:
                    return null;
                case 1:
                case 2:
                case 3:
                    return (int)SignExtend(ReadBigEndian(data, position, (int)length), (int)length);
                case 4:
                    return (double)SignExtend(ReadBigEndian(data, position, 4), 4);
                case 5:
                case 6:
                    return SignExtend(ReadBigEndian(data, position, (int)length), (int)length);
                case 7:
                    return BitConverter.Int64BitsToDouble(ReadBigEndian(data, position, 8));
                case 8:
                    return 0;
                case 9:
                    return 1;
            }

            if (serialType % 2 == 0)
            {
                var blob = new byte[length];
                Array.Copy(data, position, blob, 0, length);
                return blob;
            }

            return textEncoding.GetString(data, (int)position, (int)length);
        }

        /// <summary>
        /// Bytes a value of this serial type takes in the record body; -1 for the reserved 10 and 11.
        /// </summary>
        private static long SerialTypeLength(long serialType)
        {
            if (serialType >= 12)
            {
                return (serialType - 12) / 2;
            }

            return serialType < 0 ? -1 : new long[] { 0, 1, 2, 3, 4, 6, 8, 8, 0, 0, -1, -1 }[serialType];
        }

        private static long RecordEnd(long headerStartIndex, List<long[]> header)
        {
            return headerStartIndex + header.Sum(h => h[1] + SerialTypeLength(h[0]));
        }

        /// <summary>
        /// Reads one serial type varint per pattern column from firstColumn on; null unless every
        /// one is accepted and, when end is not -1, the last one ends at end.
        /// </summary>
        private static List<long[]> MatchSerialTypes(byte[] data, long position, List<int[]> pattern, int firstColumn, long end)
        {
            List<long[]> header = null;
            for (int column = firstColumn; column < pattern.Count; column++)
            {
                int length = ReadVarInt(data, position, out long serialType);
                if (length == 0 || (end != -1 && position + length > end) || !Accepts(pattern[column], serialType))
                {
                    return null;
                }

                header = header ?? new List<long[]>();
                header.Add(new[] { serialType, length });
                position += length;
            }

            return end == -1 || position == end ? header ?? new List<long[]>() : null;
        }

        private static bool Accepts(int[] codes, long serialType)
        {
            foreach (int code in codes)
            {
                if (code >= 0 ? serialType == code
                    : code == RecoverySignatureConstants.BOOL ? serialType >= 12
                    : code == RecoverySignatureConstants.TEXT ? serialType >= 13 && serialType % 2 == 1
                    : serialType > -code)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A record whose header-size varint is at q. Its rowid is taken from the cell when the
        /// payload size before the rowid varint agrees with the record.
        /// </summary>
        private SQLiteTableHeaderInfo HeaderAt(byte[] data, long q, List<List<int[]>> patterns)
        {
            int length = ReadVarInt(data, q, out long headerSize);
            if (length == 0 || headerSize < 2 || q + headerSize > data.Length)
            {
                return null;
            }

            for (int i = 0; i < patterns.Count; i++)
            {
                List<long[]> header = MatchSerialTypes(data, q + length, patterns[i], 0, q + headerSize);
                if (header != null)
                {
                    long payload = RecordEnd(q + length, header) - q;
                    return new SQLiteTableHeaderInfo { Valid = true, HeaderStartIndex = q + length, Header = header, TablePattern = TablePatterns[i], RowId = RowIdBefore(data, q, payload) };
                }
            }

            return null;
        }

        /// <summary>
        /// A freed cell at q whose first 4 bytes hold a freeblock header {next, size}: its payload
        /// size, rowid and header size are gone and, when they took a byte each, the NULL serial
        /// type of its INTEGER PRIMARY KEY too. Its record (the longest pattern first) must end where
        /// that freeblock or the area ends, or where the next freed or intact cell of the block starts.
        /// </summary>
        private SQLiteTableHeaderInfo FreedCellHeaderAt(byte[] data, long q, List<List<int[]>> patterns, int[] longestFirst)
        {
            if (q + 4 >= data.Length)
            {
                return null;
            }

            // The block may have reached past this area, into space used again since.
            long blockEnd = q + ReadBigEndian(data, q + 2, 2);
            if (blockEnd < q + 4)
            {
                return null;
            }

            foreach (int i in longestFirst)
            {
                for (int lost = 0; lost < 2; lost++)
                {
                    List<long[]> header = q + 4 + patterns[i].Count - lost <= blockEnd && (lost == 0 || Array.IndexOf(patterns[i][0], 0) >= 0)
                        ? MatchSerialTypes(data, q + 4, patterns[i], lost, -1) : null;
                    if (header == null)
                    {
                        continue;
                    }

                    if (lost == 1)
                    {
                        header.Insert(0, new long[] { 0, 1 });
                    }

                    long end = RecordEnd(q + 4 - lost, header);
                    if (end <= blockEnd && (end == blockEnd || end == data.Length
                        || (end + 4 <= data.Length && end + ReadBigEndian(data, end + 2, 2) == blockEnd)
                        || IntactCellAt(data, end, patterns)))
                    {
                        return new SQLiteTableHeaderInfo { Valid = true, HeaderStartIndex = q + 4 - lost, Header = header, TablePattern = TablePatterns[i] };
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Whether a table b-tree cell whose record matches a pattern starts at cell: payload size,
        /// rowid, then a record of that size.
        /// </summary>
        private bool IntactCellAt(byte[] data, long cell, List<List<int[]>> patterns)
        {
            int payloadLength = ReadVarInt(data, cell, out long payload);
            long rowId = 0;
            int rowIdLength = payloadLength == 0 ? 0 : ReadVarInt(data, cell + payloadLength, out rowId);
            SQLiteTableHeaderInfo next = rowIdLength == 0 ? null : HeaderAt(data, cell + payloadLength + rowIdLength, patterns);
            return next != null && next.RowId == rowId && rowId != 0;
        }

        /// <summary>
        /// The rowid varint of a table b-tree cell ends right before its record's header size, after
        /// the payload size varint.
        /// </summary>
        private static long RowIdBefore(byte[] data, long headerSizeIndex, long payload)
        {
            for (int rowIdLength = 1; rowIdLength <= 9; rowIdLength++)
            {
                for (int payloadLength = 1; payloadLength <= 3 && headerSizeIndex - rowIdLength - payloadLength >= 0; payloadLength++)
                {
                    if (ReadVarInt(data, headerSizeIndex - rowIdLength, out long rowId) == rowIdLength
                        && ReadVarInt(data, headerSizeIndex - rowIdLength - payloadLength, out long payloadSize) == payloadLength
                        && payloadSize == payload)
                    {
                        return rowId;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// SQLite varint at position: its length, or 0 when it runs past the data.
        /// </summary>
        private static int ReadVarInt(byte[] data, long position, out long value)
        {
            value = 0;
            for (int i = 0; i < 9 && position + i < data.Length; i++)
            {
                byte b = data[position + i];
                if (i == 8)
                {
                    value = (value << 8) | b;
                    return 9;
                }

                value = (value << 7) | (b & 0x7FL);
                if ((b & 0x80) == 0)
                {
                    return i + 1;
                }
            }

            return 0;
        }

        private static long ReadBigEndian(byte[] data, long position, int length)
        {
            long value = 0;
            for (int i = 0; i < length; i++)
            {
                value = (value << 8) | data[position + i];
            }

            return value;
        }

        private static long SignExtend(long value, int length)
        {
            int shift = 64 - 8 * length;
            return shift == 0 ? value : (value << shift) >> shift;
        }

        private static byte[] Area(byte[] data, long start, long length)
        {
            var area = new byte[length];
            Array.Copy(data, start, area, 0, length);
            return area;
        }
    }

    /// <summary>
    /// The table signatures shipped with this assembly (Services/SQLiteTableSignatures.xml),
    /// read once on first use.
    /// </summary>
    internal static class SQLiteTableSignaturesResource
    {
        internal static readonly Lazy<SQLiteTableSignatures> Signatures = new Lazy<SQLiteTableSignatures>(() =>
        {
            using (Stream stream = typeof(SQLiteTableSignaturesResource).Assembly.GetManifestResourceStream("IPhoneRecovery.Infrastructure.Services.SQLiteTableSignatures.xml"))
            {
                return (SQLiteTableSignatures)new XmlSerializer(typeof(SQLiteTableSignatures)).Deserialize(stream);
            }
        });
    }
}
