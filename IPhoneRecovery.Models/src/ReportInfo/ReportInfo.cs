/*
 * Holds one module's retrieved and recovered counts for a report, plus display images and an
 * ordering index. XML output covers the name, counts, order index and the two combined strings,
 * and skips the images and the recovered flag.
 */
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using IPhoneRecovery.Models.Export;

// ReSharper disable InconsistentNaming
namespace IPhoneRecovery.Models.ReportInfo
{
    public class ReportInfo
    {
        [CustomExport]
        public string ModuleName { get; set; }

        [CustomExport]
        public int RetrievedCount { get; set; }

        [CustomExport]
        public int RecoveredCount { get; set; }

        [CustomExport]
        public int DisplayedRetrievedCount { get; set; }

        [CustomExport]
        public int DisplayedRecoveredCount { get; set; }

        [XmlIgnore]
        public bool ReportRecovered { get; set; }

        [XmlIgnore]
        public BitmapImage ReportInfoImage { get; set; }

        [XmlIgnore]
        public BitmapImage ReportInfoImagePressed { get; set; }

        public int OrderIndex { get; set; }

        public ReportInfo()
        {
            RetrievedCount = 0;
            RecoveredCount = 0;
            DisplayedRecoveredCount = 0;
            DisplayedRetrievedCount = 0;
            // A new report starts with every count at zero and the recovered flag set.
            ReportRecovered = true;
        }

        public string DisplayedAndRecovered
        {
            // Joins the displayed and total counts, so 3 displayed out of 10 recovered gives
            // "3/10".
            get { return DisplayedRecoveredCount + "/" + RecoveredCount; }
            // The empty setter lets XmlSerializer, which needs a public setter, write this
            // property; any value assigned is discarded.
            set
            {
            }
        }

        public string DisplayedAndRetrieved
        {
            get { return DisplayedRetrievedCount + "/" +RetrievedCount; }
            set
            {
            }
        }
    }
}
