/*
 * Provides static helpers that write a list or container of T to disk as XML, CSV or Excel. Each
 * helper creates a format-specific subfolder ("XML", "CSV" or "MS Excel") under the given
 * directory and names the output file as fileName plus the format's extension. XML goes through
 * XmlSerializer. CSV and Excel are passed to CsvExport and ExportToExcel, which receive the data
 * and target path before their write call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace IPhoneRecovery.Infrastructure.Export
{
    public static class ExportUtils<T> where T : class
    {

        public static void ExportToXml(string dirFullName, string fileName, object collectionContainer)
        {
            
            // CreateDirectory creates any missing parent folders and does nothing if the folder
            // already exists.
            DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(dirFullName, "XML"));
            if (dir.Exists)
            {
                // The serializer is built for T, not for the runtime type of collectionContainer,
                // so the object passed in must be a T.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                
                // StreamWriter creates the file or overwrites an existing one with the same name.
                using (TextWriter writer = new StreamWriter(Path.Combine(dir.FullName, fileName + ".xml")))
                {
                    serializer.Serialize(writer, collectionContainer);
                }
            }

        }

        public static void ExportToCsv(string dirFullName, string fileName,  List<T> list)
        {
            DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(dirFullName, "CSV"));
            if (dir.Exists)
            {
                CsvExport<T> export = new CsvExport<T>(list);
                if (!String.IsNullOrEmpty(dir.FullName))
                {
                    export.FileFullname = Path.Combine(dir.FullName, fileName + ".csv");
                }
                export.ExportToFile();
            }
        }

        /// <summary>
        /// Same as the three-argument overload, except that the ordering and header flags are
        /// passed through to CsvExport.
        /// </summary>
        public static void ExportToCsv(string dirFullName, string fileName, List<T> list, bool ordered, bool includeHeader)
        {
            DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(dirFullName, "CSV"));
            if (dir.Exists)
            {
                CsvExport<T> export = new CsvExport<T>(list, ordered, includeHeader);
                if (!String.IsNullOrEmpty(dir.FullName))
                {
                    export.FileFullname = Path.Combine(dir.FullName, fileName + ".csv");
                }
                export.ExportToFile();
            }
        }

        public static void ExportToExcel(string dirFullName, string fileName, List<T> list, bool openExcel)
        {
            DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(dirFullName, "MS Excel"));
            if (dir.Exists)
            {
                // The data and file path are set as fields on the exporter before GenerateReport
                // reads them.
                ExportToExcel<T, List<T>> excel = new ExportToExcel<T, List<T>>();
                excel.dataToPrint = list;
                if (!String.IsNullOrEmpty(dir.FullName))
                {
                    excel.FileFullname = Path.Combine(dir.FullName, fileName + ".xls");
                }
                // Whether Excel is opened afterwards is left entirely to GenerateReport, via the
                // openExcel flag.
                excel.GenerateReport(openExcel);
            }
            
        }



    }
}
