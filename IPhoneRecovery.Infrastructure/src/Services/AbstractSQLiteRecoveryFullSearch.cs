namespace IPhoneRecovery.Infrastructure.Services
{
    using System.Collections.Generic;

    using IPhoneRecovery.Infrastructure.Models;
    using IPhoneRecovery.Models;

    /// <summary>
    /// Recovery that looks for record headers anywhere in the database file, live pages included,
    /// instead of only in its free space.
    /// </summary>
    public abstract class AbstractSQLiteRecoveryFullSearch<T> : AbstractSQLiteRecovery<T> where T : IRecoveryObject
    {
        internal override List<byte[]> SearchAreas(byte[] data, SQLiteHeader sqliteHeader)
        {
            return new List<byte[]> { data };
        }
    }
}
