/*
 * Holds the Internet history entries behind a CollectionViewSource and filters them with a mode
 * string. The view model links itself to its view in the constructor. Setting Filter refreshes the
 * view, which runs ApplyFilter once per entry. The filter can be empty, "all" or "deleted", or one
 * of the last two followed by "+" and search text. Replacing the entry list points the source at
 * the new list and raises change notifications for the raw list and the filtered view.
 */
namespace IPhoneRecovery.InternetHistoryModule.InternetHistoryList
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Data;
    using IPhoneRecovery.ApplicationSettings.Common;
    using IPhoneRecovery.InternetHistoryModule.Model;
    using IPhoneRecovery.InternetHistoryModule.Properties;
    using IPhoneRecovery.Infrastructure.Common;
    using IPhoneRecovery.Models;
    using Microsoft.Practices.Composite.Logging;
    using Microsoft.Practices.Composite.Modularity;
    using Microsoft.Practices.Composite.Presentation.Events;
    using Microsoft.Practices.Composite.Regions;
    using Microsoft.Practices.Unity;
    
    using IPhoneRecovery.Util;

    public class InternetHistoryListViewModel : BaseNotifyPropertyChanged, IInternetHistoryListViewModel, IListViewModel
    {
        private readonly IRegionManager regionManager;
        private ICollectionView internetHistoryListCollectionView;
        private ObservableCollection<InternetHistoryEntry> internetHistoryEntriesList;
        private string trialMessageText;
        private bool trialMessageGridVisibility;

        public string HeaderInfo { get;  set; }

        public InternetHistoryListViewModel(IInternetHistoryListView view, IRegionManager regionManager)
        {
            View = view;
            // Makes a two-way link: the view's Model is this instance, and OnFilterChanged later
            // calls back into View for the license text.
            View.Model = this;
            this.regionManager = regionManager;
            internetHistoryEntriesList = new ObservableCollection<InternetHistoryEntry>();
            HeaderInfo = Resources.InternetHistoryTitle;
            CvsInternetHistory = new CollectionViewSource();
            CvsInternetHistory.Source = internetHistoryEntriesList;
            // Attaching the handler here means every refresh of CvsInternetHistory.View calls
            // ApplyFilter for each entry in the current source.
            CvsInternetHistory.Filter += ApplyFilter;
        }

        private string filter;
        public string Filter
        {
            get
            {
                return filter;

            }
            set
            {
                filter = value;
                OnFilterChanged();
            }
        }

        void OnFilterChanged()
        {
            // Refresh runs ApplyFilter again over every entry. If no current item remains
            // afterwards, the first visible entry becomes current.
            CvsInternetHistory.View.Refresh();

            if (CvsInternetHistory.View.CurrentItem == null)
            {
                CvsInternetHistory.View.MoveCurrentToFirst();
            }

            // The license text changes only while it is visible. Any filter that begins with
            // "deleted", with or without search text, passes true, and every other filter passes
            // false.
            if (View.IsLicenseTextVisible())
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

        void ApplyFilter(object sender, FilterEventArgs e)
        {
            InternetHistoryEntry item = e.Item as InternetHistoryEntry;

            // A null or empty filter shows every entry.
            if (String.IsNullOrEmpty(Filter) || Filter.Length == 0)
            {
                e.Accepted = true;
                return;
            }

            // The exact string "deleted" keeps only entries whose Recovered flag is true.
            if (Filter.Equals("deleted"))
            {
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

            if (Filter.Equals("all"))
            {
                e.Accepted = true;
                return;
            }


            // The search text is everything after the 8-character prefix. For example,
            // "deleted+goo" gives "goo", which is matched ignoring case against the URL, the
            // title, the last-visited text and the visit count, and only for entries whose
            // Recovered flag is true.
            if (Filter.StartsWith("deleted+"))
            {
                string subString = Filter.Substring(Filter.IndexOf("deleted+") + 8);

                if (item.Recovered && (item.Url.Contains(subString, StringComparison.OrdinalIgnoreCase)
                    || item.Title.Contains(subString, StringComparison.OrdinalIgnoreCase)
                    || item.LastVisitedDate.Contains(subString, StringComparison.OrdinalIgnoreCase)
                    || item.VisitCount.ToString().Contains(subString, StringComparison.OrdinalIgnoreCase)
                    ))
                    e.Accepted = true;
                else
                    e.Accepted = false;
            }
            else if (Filter.StartsWith("all+"))
            {
                // The same text match without the Recovered condition, after the 4-character
                // prefix. For example, "all+42" searches for "42", which also matches a visit
                // count of 142 because the count is compared as text.
                string subString = Filter.Substring(Filter.IndexOf("all+") + 4);
                if (item.Url.Contains(subString, StringComparison.OrdinalIgnoreCase)
                    || item.Title.Contains(subString, StringComparison.OrdinalIgnoreCase)
                    || item.LastVisitedDate.Contains(subString, StringComparison.OrdinalIgnoreCase)
                    || item.VisitCount.ToString().Contains(subString, StringComparison.OrdinalIgnoreCase)
                    )
                    e.Accepted = true;
                else
                    e.Accepted = false;
            }
        }

        internal CollectionViewSource CvsInternetHistory { get; set; }

        public ICollectionView AllInternetHistory
        {
            // Bindings read the filtered view rather than the raw collection, so only entries
            // accepted by ApplyFilter appear.
            get { return CvsInternetHistory.View; }
        }     

        public IInternetHistoryListView View { get; set; }

        public ObservableCollection<InternetHistoryEntry> InternetHistoryEntriesList
        {
            get
            {
                return internetHistoryEntriesList;
            }
            set
            {
                internetHistoryEntriesList = value;
                // Giving the source a new collection makes a new view for it. For that reason
                // AllInternetHistory is also reported as changed, so bindings pick up the new
                // view. The Filter handler stays attached because it belongs to the
                // CollectionViewSource, not to the view.
                CvsInternetHistory.Source = internetHistoryEntriesList;
                OnPropertyChanged("InternetHistoryEntriesList");
                OnPropertyChanged("AllInternetHistory");
            }
        }

        public string TrialMessageText
        {
            get { return trialMessageText; }
            set
            {
                trialMessageText = value;
                OnPropertyChanged("TrialMessageText");
            }
        }

        public bool TrialMessageGridVisibility
        {
            get
            {
                return trialMessageGridVisibility;
            }
            set
            {
                trialMessageGridVisibility = value;
                OnPropertyChanged("TrialMessageGridVisibility");
            }
        }

        private bool isAllSelected;
        public bool IsAllSelected
        {
            get
            {
                return isAllSelected;
            }
            set
            {
                isAllSelected = value;
                OnPropertyChanged("IsAllSelected");
            }
        }

        private bool isToggleOn;
        public bool IsToggleOn
        {
            get
            {
                return isToggleOn;
            }
            set
            {
                isToggleOn = value;
                OnPropertyChanged("IsToggleOn");
            }
        }
    }
}
