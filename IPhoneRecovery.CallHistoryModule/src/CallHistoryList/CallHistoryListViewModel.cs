/*
 * Presents a collection of call records through a CollectionViewSource whose filter callback reads
 * the Filter string and passes or rejects each item. The constructor hands this instance to the
 * view, creates an empty collection and makes it the source of the CollectionViewSource. Setting
 * Filter refreshes that view, selects the first item if nothing is current, and may update the
 * view's license text. Replacing CallHistory re-points the source and announces both CallHistory
 * and AllCallHistory, since the latter is the view built from that source. The other properties
 * store a value and raise a change notification named after themselves.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using IPhoneRecovery.Models.CallHistory;
using IPhoneRecovery.Util;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.CallHistoryModule.CalendarsList;
using IPhoneRecovery.CallHistoryModule.Properties;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Models.Common;

namespace IPhoneRecovery.CallHistoryModule.CallHistoryList
{
    /// <summary>
    /// Backs the call history list: one filtered view over the collection, driven by the Filter
    /// string.
    /// </summary>
    public class CallHistoryListViewModel : BaseNotifyPropertyChanged, ICallHistoryListViewModel, IListViewModel
    {
        private string trialMessageText;
        private bool trialMessageGridVisibility;

        private ObservableCollection<Models.CallHistory.CallHistory> callHistory;
        private Models.CallHistory.CallHistory selectedCallHistory;
        /// <summary>
        /// Null, like an empty string, makes ApplyFilter accept every item.
        /// </summary>
        private string filter = null;
        private bool isAllSelected = false;
        private bool isToggleOn = false;

        public string HeaderInfo { get; set; }

        public CallHistoryListViewModel(ICallHistoryListView view)
        {
            View = view;
            // The view receives this instance before callHistory and CvsCallHistory are assigned
            // below.
            View.ViewModel = this;
            callHistory = new ObservableCollection<Models.CallHistory.CallHistory>();
            HeaderInfo = Resources.CallHistoryTitle;
            CvsCallHistory = new CollectionViewSource();
            // The source is the same collection the CallHistory getter returns, so items added to
            // it appear in AllCallHistory without any further call.
            CvsCallHistory.Source = callHistory;

            // Filter values are "deleted", "all", "deleted+text" or "all+text"; any other value
            // leaves e.Accepted unset.
            CvsCallHistory.Filter += ApplyFilter;
               
        }

        public string Filter
        {
            get { return filter; }
            set
            {
                // The field is stored before OnFilterChanged runs, because the refresh calls
                // ApplyFilter, which reads Filter.
                filter = value;
                OnFilterChanged();
            }
        }

        private void OnFilterChanged()
        {
            // Refresh reruns ApplyFilter over every item; if the current item was filtered out,
            // the first visible item is selected.
            this.CvsCallHistory.View.Refresh();
            if (this.CvsCallHistory.View.CurrentItem == null)
            {
                this.CvsCallHistory.View.MoveCurrentToFirst();
            }

            // The license text is shown only when the filter starts with "deleted" and the text is
            // already visible.
            if (View.IsLicenseTextVisible()
                )
            {
                if (filter != null && filter.StartsWith("deleted"))
                {
                    View.SetLicenseText(true);
                }
                else
                {
                    View.SetLicenseText(false);
                }
            }
        }

        private void ApplyFilter(object sender, FilterEventArgs e)
        {
            Models.CallHistory.CallHistory item = (Models.CallHistory.CallHistory)e.Item;
            // An empty or null Filter shows everything, as "all" does.
            if (string.IsNullOrEmpty(Filter) || Filter.Length == 0)
            {
                e.Accepted = true;
                return;
            }
            else if (Filter.Equals("deleted"))
            {
                // With "deleted", only items whose Recovered flag is set pass; with "all", every
                // item passes.
                if (item.Recovered)
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
                return;
            }
            else if (Filter.Equals("all"))
            {
                e.Accepted = true;
                return;
            }
            else if (Filter.StartsWith("deleted+"))
            {
                // Eight is the length of "deleted+", so filterContent is the text after it,
                // compared case-insensitively.
                var filterContent = Filter.Substring(Filter.IndexOf("deleted+") + 8);
                // Items not marked Recovered are rejected before any text is compared. If nothing
                // follows "deleted+", filterContent is empty, and Contains with an empty string is
                // true, so every recovered item passes.
                if (item.Recovered)
                {
                    // A null Address, Date or Contact on any item throws here while filtering.
                    if (item.FlagStatus.Contains(filterContent, StringComparison.OrdinalIgnoreCase) || item.Date.Contains(filterContent, StringComparison.OrdinalIgnoreCase)|| item.DurationLabel.Contains(filterContent, StringComparison.OrdinalIgnoreCase) || item.Address.Contains(filterContent, StringComparison.OrdinalIgnoreCase) || item.Contact.FullName.Contains(filterContent, StringComparison.OrdinalIgnoreCase))
                    {
                        e.Accepted = true;
                    }
                    else
                    {
                        e.Accepted = false;
                    }
                }
                else
                {
                    e.Accepted = false;
                }
                return;
            }
            else if (Filter.StartsWith("all+"))
            {
                // Four is the length of "all+".
                var filterContent = Filter.Substring(Filter.IndexOf("all+") + 4);
                // An item passes if any one of its five fields contains the text. For example,
                // Filter "all+555" gives filterContent "555", and an item whose Address is
                // "5550100" is accepted whatever its Recovered flag.
                if (item.FlagStatus.Contains(filterContent, StringComparison.OrdinalIgnoreCase) || item.Date.Contains(filterContent, StringComparison.OrdinalIgnoreCase) || item.DurationLabel.Contains(filterContent, StringComparison.OrdinalIgnoreCase) || item.Address.Contains(filterContent, StringComparison.OrdinalIgnoreCase) || item.Contact.FullName.Contains(filterContent, StringComparison.OrdinalIgnoreCase))
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
            }

        }
        /// <summary>
        /// CvsCallHistory owns the filtered view, and the Filter handler added in the constructor
        /// stays attached to this object for its whole life.
        /// </summary>
        internal CollectionViewSource CvsCallHistory { get; set; }

        /// <summary>
        /// This returns whatever view CvsCallHistory currently holds, so it can change when the
        /// source is replaced.
        /// </summary>
        public ICollectionView AllCallHistory { get { return CvsCallHistory.View; } }

        public ICallHistoryListView View { get; set; }
        public ObservableCollection<Models.CallHistory.CallHistory> CallHistory
        {
            get { return this.callHistory; }
            set
            {
                this.callHistory = value;
                // Assigning a new source gives CvsCallHistory a new view. That is why
                // AllCallHistory is announced along with CallHistory, so bindings pick up the new
                // view.
                this.CvsCallHistory.Source = value;
                this.OnPropertyChanged("CallHistory");
                this.OnPropertyChanged("AllCallHistory");
            }
        }

        /// <summary>
        /// This field is separate from the view's CurrentItem. OnFilterChanged moves CurrentItem
        /// and leaves this value unchanged.
        /// </summary>
        public Models.CallHistory.CallHistory SelectedCallHistory
        {
            get { return this.selectedCallHistory; }
            set
            {
                this.selectedCallHistory = value;
                this.OnPropertyChanged("SelectedCallHistory");
            }
        }

        public string TrialMessageText
        {
            get { return this.trialMessageText; }
            set
            {
                this.trialMessageText = value;
                this.OnPropertyChanged("TrialMessageText");
            }
        }

        public bool TrialMessageGridVisibility
        {
            get { return this.trialMessageGridVisibility; }
            set
            {
                this.trialMessageGridVisibility = value;
                this.OnPropertyChanged("TrialMessageGridVisibility");
            }
        }

        public bool IsAllSelected
        {
            get { return isAllSelected; }
            set
            {
                isAllSelected = value;
                this.OnPropertyChanged("IsAllSelected");
            }
        }

        public bool IsToggleOn
        {
            get { return isToggleOn; }
            set
            {
                isToggleOn = value;
                this.OnPropertyChanged("IsToggleOn");
            }
        }
    }
}
