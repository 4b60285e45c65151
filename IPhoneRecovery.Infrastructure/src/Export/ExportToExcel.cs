using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace IPhoneRecovery.Infrastructure.Export
{
    /// <summary>
    /// Writes a list as an Excel workbook in SpreadsheetML (XML Spreadsheet 2003), which Excel
    /// opens without Office automation: a header row of the CustomExport property names, ordered
    /// by OrderIndex, then one row per item.
    /// </summary>
    public class ExportToExcel<T, TList> where T : class where TList : IEnumerable<T>
    {
        public TList dataToPrint { get; set; }

        public string FileFullname { get; set; }

        /// <summary>
        /// openExcel opens the written file with the program registered for it.
        /// </summary>
        public void GenerateReport(bool openExcel)
        {
            List<PropertyInfo> columns = CsvExport<T>.ExportColumns(true);
            var settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(FileFullname, settings))
            {
                const string ss = "urn:schemas-microsoft-com:office:spreadsheet";
                writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                writer.WriteStartElement("Workbook", ss);
                writer.WriteAttributeString("xmlns", "ss", null, ss);
                writer.WriteStartElement("Worksheet", ss);
                writer.WriteAttributeString("Name", ss, typeof(T).Name);
                writer.WriteStartElement("Table", ss);

                WriteRow(writer, ss, columns.ConvertAll(c => c.Name));
                foreach (T item in dataToPrint)
                    WriteRow(writer, ss, columns.ConvertAll(c => Convert.ToString(c.GetValue(item, null))));

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            if (openExcel)
                Process.Start(new ProcessStartInfo(FileFullname) { UseShellExecute = true });
        }

        private static void WriteRow(XmlWriter writer, string ss, List<string> values)
        {
            writer.WriteStartElement("Row", ss);
            foreach (string value in values)
            {
                writer.WriteStartElement("Cell", ss);
                writer.WriteStartElement("Data", ss);
                writer.WriteAttributeString("Type", ss, "String");
                // Characters XML cannot hold (e.g. NUL from recovered text) are left out.
                writer.WriteString(new string((value ?? string.Empty).Where(ch => XmlConvert.IsXmlChar(ch) || char.IsSurrogate(ch)).ToArray()));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
