/*
 * Holds values read from a SQLite database file header, together with the file's path, and derives
 * the file size from the page count and page size.
 */
namespace IPhoneRecovery.Infrastructure.Models
{
    public class SQLiteHeader
    {
        public string SqliteDatabaseFileFullPath { get; set; }

        public string Signature { get; set; }

        public int PageSize { get; set; }

        public int NumberOfPages { get; set; }

        public int PageNumberOfFirstFreelistTrunkPage { get; set; }

        public int TotalNumberOfFreelistPagesBytestotalNumberOfFreelistPages { get; set; }

        public int HighestNumberedRootPageNumber { get; set; }

        public bool IsAutoVacuum { get; set; }

        /// <summary>
        /// Gets the SQLite database file size in bytes.
        /// </summary>
        public long SqliteDatabaseSizeInBytes()
        {
            // Casting to long before multiplying avoids int overflow. For example, 1,000,000 pages
            // of 4096 bytes is 4,096,000,000, which is beyond int range.
            return (long)NumberOfPages * PageSize;
        }
    }
}
