/*
 * Backs a scan-report view with a title string and a collection of report entries; the constructor
 * links the view both ways and starts the collection empty, and HasSomeData scans that collection
 * for any entry with recovered or retrieved items.
 */
namespace IPhoneRecovery.Core.ViewModels
{
    using System.Collections.ObjectModel;
    using IPhoneRecovery.Infrastructure.Common;
    using IPhoneRecovery.Infrastructure.ViewModels;
    using IPhoneRecovery.Infrastructure.Views;
    using IPhoneRecovery.Models.ReportInfo;

    /// <summary>
    /// This class is a view model for IScanReportDialogWindowView.
    /// </summary>
    public class ScanReportDialogWindowViewModel : BaseNotifyPropertyChanged, IScanReportDialogWindowViewModel
    {
        private ObservableCollection<ReportInfo> reportInfos;

        public ScanReportDialogWindowViewModel(IScanReportDialogWindowView view)
        {
            this.View = view;
            this.View.Model = this;

            // Created here so HasSomeData returns false rather than failing before any reports are
            // assigned.
            this.reportInfos = new ObservableCollection<ReportInfo>();
        }

        public IScanReportDialogWindowView View { get; set; }

        public void Refresh()
        {

        }

        public string scanReportTitleMessage;
        public string ScanReportTitleMessage
        {
            get
            {
                return this.scanReportTitleMessage;
            }

            set
            {
                this.scanReportTitleMessage = value;
                this.OnPropertyChanged("ScanReportTitleMessage");
            }
        }

        public ObservableCollection<ReportInfo> ReportInfos
        {
            get
            {
                return this.reportInfos;
            }

            // Replacing the whole collection raises ReportInfos; adding or removing items raises
            // the collection's own events instead.
            set
            {
                this.reportInfos = value;
                this.OnPropertyChanged("ReportInfos");
            }
        }

        /// <summary>
        /// Stops at the first entry with a positive count; counts (0,0) then (0,3) give true, and
        /// an empty collection gives false.
        /// </summary>
        public bool HasSomeData()
        {
            foreach (var reportInfo in reportInfos)
            {
                if (reportInfo.RecoveredCount > 0 || reportInfo.RetrievedCount > 0)
                    return true;
            }
            return false;
        }
    }
}
