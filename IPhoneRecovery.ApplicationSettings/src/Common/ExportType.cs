/*
 * A closed set of export formats: the private constructor allows only the five static instances,
 * and ToString gives the label the list shows. Values builds a new list on each read, so a caller
 * that changes it affects no other, and comparison is by reference.
 */
using System.Collections.Generic;

namespace IPhoneRecovery.ApplicationSettings.Common
{
    /// <summary>
    /// The export formats offered in the export dialog's list, in display order.
    /// </summary>
    public sealed class ExportType
    {
        public static readonly ExportType Csv = new ExportType("CSV");
        public static readonly ExportType Xml = new ExportType("XML");
        public static readonly ExportType Excel = new ExportType("MS Excel");
        public static readonly ExportType Vcf = new ExportType("vCard (VCF)");
        public static readonly ExportType All = new ExportType("All formats");

        private readonly string name;

        private ExportType(string name)
        {
            this.name = name;
        }

        public static List<ExportType> Values
        {
            get { return new List<ExportType> { Csv, Xml, Excel, Vcf, All }; }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
