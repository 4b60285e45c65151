/*
 * Shows a list of Appointment objects to a view through a CollectionViewSource, and its Filter
 * handler decides for each item whether the filter string lets it through. The constructor links
 * the view and the model in both directions and wires ApplyFilter to the source. Setting Filter
 * refreshes the view, picks a current item again and, while the view shows its license text,
 * switches that text. Replacing CalendarItems points the source at the new collection and raises
 * change notices for both CalendarItems and AllCalItems, since AllCalItems reads CvsCalItems.View.
 * The other properties are plain values that raise PropertyChanged on every set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.CalendarsModule.Properties;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Models.Calendar;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Regions;

namespace IPhoneRecovery.CalendarsModule.CalendarsList
{
    /// <summary>
    /// Backs the appointment list; the view shows calendarItems through CvsCalItems, filtered by
    /// the Filter string.
    /// </summary>
    public class CalendarsListViewModel : BaseNotifyPropertyChanged, ICalendarsListViewModel, IListViewModel
    {
        private readonly IRegionManager regionManager;
        private Appointment selectedCalendarItem;
        private ObservableCollection<Appointment> calendarItems;
        private string trialMessageText;
        private bool trialMessageGridVisibility;
        private string filter;
        private bool isAllSelected;
        private bool isToggleOn;

        public String HeaderInfo { get; set; }

        public CalendarsListViewModel(ICalendarsListView view, IRegionManager regionManager)
        {
            View = view;
            // CvsCalItems is still null at this point, so reading AllCalItems during this
            // assignment would throw.
            View.Model = this;
            this.regionManager = regionManager;

            calendarItems = new ObservableCollection<Appointment>();
            HeaderInfo = Resources.CalendarsTitle;

            CvsCalItems = new CollectionViewSource();
            // The view source wraps the collection instance created here.
            CvsCalItems.Source = calendarItems;
            // ApplyFilter runs once per item whenever the view is built or refreshed; Filter
            // starts as null, so every item is accepted at first.
            CvsCalItems.Filter += ApplyFilter;
        }

        public string Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                // Every assignment refreshes the view, re-running ApplyFilter over all items.
                OnFilterChanged();
            }
        }

        private void OnFilterChanged()
        {
            CvsCalItems.View.Refresh();
            // Keeps a current item after filtering whenever any item remains.
            if (CvsCalItems.View.CurrentItem == null)
                CvsCalItems.View.MoveCurrentToFirst();

            // The text is only switched while the view reports it visible; otherwise a filter
            // change leaves it as it is.
            if (View.IsLicenseTextVisible())
            {
                // Matches "deleted" and every "deleted+text" search alike.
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

        /// <summary>
        /// Filter grammar: empty or "all" shows everything, "deleted" shows only recovered items,
        /// and "deleted+text" or "all+text" search Description, Summary, LocationTitle,
        /// StartDateText and EndDateText ignoring case. Any other value accepts the item, since
        /// e.Accepted keeps its default of true.
        /// </summary>
        private void ApplyFilter(object sender, FilterEventArgs e)
        {
            // The cast expects every item in the source to be an Appointment; any other item type
            // throws here.
            var calItem = (Appointment)e.Item;

            if (string.IsNullOrEmpty(Filter) || Filter.Length == 0)
            {
                e.Accepted = true;
                return;
            }

            // Equals is exact and case-sensitive, so "Deleted" or "deleted " matches neither this
            // check nor the prefix checks below, and the item is then accepted.
            if (Filter.Equals("deleted"))
            {
                if (calItem.Recovered)
                {
                    e.Accepted = true;
                    return;
                }
                e.Accepted = false;
                return;
            }

            if (Filter.Equals("all"))
            {
                e.Accepted = true;
                return;
            }

            // This is checked after the exact "deleted" case, so "deleted+" with nothing after it
            // gives an empty term, which every string contains, and every recovered item passes.
            if (Filter.StartsWith("deleted+"))
            {
                // The search term is the text after the prefix: "deleted+Lunch" gives "Lunch".
                string f = Filter.Substring(Filter.IndexOf("deleted+") + 8);
                if (calItem.Recovered)
                {
                    // Only Description and LocationTitle fall back to empty; Summary,
                    // StartDateText and EndDateText are used as they are whenever the || chain
                    // reaches them.
                    if ((calItem.Description ?? string.Empty).Contains(f, StringComparison.OrdinalIgnoreCase)
                       || calItem.Summary.Contains(f, StringComparison.OrdinalIgnoreCase)
                        || (calItem.LocationTitle ?? string.Empty).Contains(f, StringComparison.OrdinalIgnoreCase)
                        || calItem.StartDateText.Contains(f, StringComparison.OrdinalIgnoreCase)
                        || calItem.EndDateText.Contains(f, StringComparison.OrdinalIgnoreCase))
                    {
                        e.Accepted = true;
                        return;
                    }
                    else
                    {
                        e.Accepted = false;
                        return;
                    }

                }
                else
                {
                    e.Accepted = false;
                    return;
                }
            }

            // This is the same five-field search as the deleted branch but without the Recovered
            // test, so live and recovered items both match.
            if (Filter.StartsWith("all+"))
            {

                // The search term is the text after the prefix: "all+Lunch" gives "Lunch".
                string f = Filter.Substring(Filter.IndexOf("all+") + 4);

                if ((calItem.Description ?? string.Empty).Contains(f, StringComparison.OrdinalIgnoreCase)
                    || calItem.Summary.Contains(f, StringComparison.OrdinalIgnoreCase)
                    || (calItem.LocationTitle ?? string.Empty).Contains(f, StringComparison.OrdinalIgnoreCase)
                    || calItem.StartDateText.Contains(f, StringComparison.OrdinalIgnoreCase)
                    || calItem.EndDateText.Contains(f, StringComparison.OrdinalIgnoreCase)
                    )
                {
                    e.Accepted = true;
                    return;
                }
                else
                {
                    e.Accepted = false;
                    return;
                }
            }
        }

        internal CollectionViewSource CvsCalItems { get; set; }

        /// <summary>
        /// This returns whatever view the source currently holds, so it changes whenever
        /// CalendarItems is replaced.
        /// </summary>
        public ICollectionView AllCalItems
        {
            get { return CvsCalItems.View; }
        }

        public ICalendarsListView View { get; set; }

        public ObservableCollection<Appointment> CalendarItems
        {
            get { return calendarItems; }
            set
            {
                calendarItems = value;
                // A new Source makes the CollectionViewSource build a new view, which applies
                // ApplyFilter with the current Filter; the AllCalItems notice tells bindings to
                // fetch that new view.
                CvsCalItems.Source = calendarItems;
                OnPropertyChanged("CalendarItems");
                OnPropertyChanged("AllCalItems");
            }
        }

        public Appointment SelectedCalendarItem
        {
            get { return selectedCalendarItem; }
            // There is no equality check, so assigning the same item again still raises a notice.
            set
            {
                selectedCalendarItem = value;
                OnPropertyChanged("SelectedCalendarItem");
            }
        }

        /// <summary>
        /// Nothing in this class sets the two trial properties; they are filled from outside and
        /// only announced here.
        /// </summary>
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
            get { return trialMessageGridVisibility; }
            set
            {
                trialMessageGridVisibility = value;
                OnPropertyChanged("TrialMessageGridVisibility");
            }
        }

        public bool IsAllSelected
        {
            get { return isAllSelected; }
            set
            {
                isAllSelected = value;
                OnPropertyChanged("IsAllSelected");
            }
        }

        /// <summary>
        /// Nothing in this class reads IsToggleOn or IsAllSelected; their setters only store the
        /// value and notify bindings.
        /// </summary>
        public bool IsToggleOn
        {
            get { return isToggleOn; }
            set
            {
                isToggleOn = value;
                OnPropertyChanged("IsToggleOn");
            }
        }
    }
}
