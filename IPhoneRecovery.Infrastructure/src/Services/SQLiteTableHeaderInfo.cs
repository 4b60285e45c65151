namespace IPhoneRecovery.Infrastructure.Services
{
    using System.Collections.Generic;

    using IPhoneRecovery.Infrastructure.Models;

    /// <summary>
    /// A record header found in the database bytes. Header holds one {serial type, varint length}
    /// per column, in column order, starting at HeaderStartIndex; the record body follows the last
    /// of them.
    /// </summary>
    public class SQLiteTableHeaderInfo
    {
        public bool Valid { get; set; }

        public long HeaderStartIndex { get; set; }

        public List<long[]> Header { get; set; }

        public SQLiteSignature.TablePattern TablePattern { get; set; }

        public long RowId { get; set; }
    }
}
