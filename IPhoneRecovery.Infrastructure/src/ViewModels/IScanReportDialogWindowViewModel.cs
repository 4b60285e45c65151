/*
 * Holds the report rows as an ObservableCollection of ReportInfo, a title message, a Refresh call
 * and a HasSomeData check that returns bool.
 */
using System.Collections.ObjectModel;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models.ReportInfo;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IScanReportDialogWindowViewModel
    {
        IScanReportDialogWindowView View { get; }
        ObservableCollection<ReportInfo> ReportInfos { get; set; }
        void Refresh();
        string ScanReportTitleMessage { get; set; }
        bool HasSomeData();
    }
}
