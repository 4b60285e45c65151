using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using IPhoneRecovery.Models.Export;

namespace IPhoneRecovery.Infrastructure.Export
{
    /// <summary>
    /// Writes a list as CSV: one column per property marked CustomExport, headed by the property
    /// name. Values holding a separator, quote or line break are quoted with doubled quotes.
    /// </summary>
    public class CsvExport<T> where T : class
    {
        private readonly List<T> list;
        private readonly bool ordered;
        private readonly bool includeHeader;

        public string FileFullname { get; set; }

        public CsvExport(List<T> list) : this(list, true, true)
        {
        }

        /// <summary>
        /// ordered sorts the columns by OrderIndex (else declaration order); includeHeader writes
        /// the property names as the first row.
        /// </summary>
        public CsvExport(List<T> list, bool ordered, bool includeHeader)
        {
            this.list = list;
            this.ordered = ordered;
            this.includeHeader = includeHeader;
        }

        /// <summary>
        /// The properties marked CustomExport, by OrderIndex when ordered.
        /// </summary>
        public static List<PropertyInfo> ExportColumns(bool ordered)
        {
            var columns = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(CustomExportAttribute), true));
            if (ordered)
                columns = columns.OrderBy(p => p.GetCustomAttribute<CustomExportAttribute>(true).OrderIndex);
            return columns.ToList();
        }

        public void ExportToFile()
        {
            List<PropertyInfo> columns = ExportColumns(ordered);
            // UTF-8 with a byte order mark, so spreadsheet programs read non-ASCII text correctly.
            using (var writer = new StreamWriter(FileFullname, false, Encoding.UTF8))
            {
                if (includeHeader)
                    writer.WriteLine(string.Join(",", columns.Select(c => Escape(c.Name))));

                foreach (T item in list)
                    writer.WriteLine(string.Join(",", columns.Select(c => Escape(Convert.ToString(c.GetValue(item, null))))));
            }
        }

        private static string Escape(string value)
        {
            if (value == null)
                return string.Empty;
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }
    }
}
