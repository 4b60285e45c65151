/*
 * Interface for the call history list view model: the record collection that recovery fills, the
 * selected record, the trial message text and visibility, and the paired view.
 */
using System.Collections.ObjectModel;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Models.CallHistory;

namespace IPhoneRecovery.CallHistoryModule.CalendarsList
{
    public interface ICallHistoryListViewModel : IListViewModel
    {

       ICallHistoryListView View { get; set; }

       string TrialMessageText { get; set; }

       bool TrialMessageGridVisibility { get;set;}

       ObservableCollection<CallHistory> CallHistory { get; set; }
       
       // Contains the current selected item in the listview
       CallHistory SelectedCallHistory { get; set; }
        
    }
}
