using System.Collections.ObjectModel;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.InternetHistoryModule.Model;

namespace IPhoneRecovery.InternetHistoryModule.InternetHistoryList
{
    public interface IInternetHistoryListViewModel : IListViewModel
    {
        IInternetHistoryListView View { get; }
        string TrialMessageText { get; set; }
        bool TrialMessageGridVisibility { get; set; }
        /// <summary>
        /// The source of the grid's filtered view, and copied on the UI thread for export.
        /// </summary>
        ObservableCollection<InternetHistoryEntry> InternetHistoryEntriesList { get; set; }
    }
}
