/*
 * Holds the contacts for the list view and exposes them through a CollectionViewSource filtered by
 * the Filter string. The constructor links view and view model both ways and attaches ApplyFilter
 * to the view source. Setting Filter refreshes the view, which runs ApplyFilter again for each
 * contact; it then restores a current item and, while the license text is visible, switches it
 * between deleted-only and all contacts. Replacing Contacts points the view source at the new
 * collection and announces both Contacts and AllContacts. Most other properties only store a value
 * and raise PropertyChanged for bindings.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ContactsModule.Properties;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.ContactsModule.ContactsList {
    /// <summary>
    ///     ContactsListViewModel class.
    /// </summary>
    public class ContactsListViewModel : BaseNotifyPropertyChanged, IContactsListViewModel {

        #region Constructor(s)

        public ContactsListViewModel(IContactsListView View) {

            this.View = View;
            // Gives the view its back reference, which it needs to reach this view model.
            this.View.ViewModel = this;

            contacts = new ObservableCollection<Contact>();


            //Header info label
            HeaderInfo = Resources.ContactsTitle;

            //Search & Filter
            CvsContacts = new CollectionViewSource();
            // The view source wraps the initial collection; replacing Contacts later rebinds it
            // to the new collection.
            CvsContacts.Source = contacts;
            // ApplyFilter runs for each contact whenever the collection view is created or
            // refreshed, including after Contacts is replaced.
            CvsContacts.Filter += ApplyFilter;
        }

        #endregion Constructor(s)

        #region Property(ies)

        /// <summary>
        /// "Header Info" value.
        /// </summary>
        public String HeaderInfo { get; set; }

        /// <summary>
        /// A null or empty value and "all" accept every contact. "deleted" accepts only contacts
        /// with Recovered set. "deleted+text" and "all+text" add a text search, and any other value
        /// leaves Accepted as it is.
        /// </summary>
        private string filter;

        /// <summary>
        /// "Filter" value.
        /// </summary>
        public string Filter {
            get { return filter; }
            set {
                filter = value;
                OnFilterChanged();
            }
        }

        /// <summary>
        /// Refresh applies the new filter. If the current item was filtered out, the view moves to
        /// the first visible contact, and stays without a current item when nothing is visible. For
        /// example, "deleted+ann" sets the deleted-only license text, while "all+ann" sets the full
        /// one.
        /// </summary>
        private void OnFilterChanged()
        {
            CvsContacts.View.Refresh();
            if (CvsContacts.View.CurrentItem == null)
            {
                CvsContacts.View.MoveCurrentToFirst();
            }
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

        private void ApplyFilter(object sender, FilterEventArgs e)
        {
            // The cast relies on every item being a Contact, which holds while the source is an
            // ObservableCollection<Contact>.
            Contact contactObject = (Contact)e.Item;
            if (string.IsNullOrEmpty(Filter) || Filter.Length == 0)
            {
                e.Accepted = true;
            }
            else if (Filter.Equals("deleted"))
            {
                if (contactObject.Recovered)
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
            }
            else if (Filter.Equals("all"))
            {
                e.Accepted = true;
            }
            else if (Filter.StartsWith("deleted+"))
            {
                // For "deleted+ann", IndexOf returns 0, and 0 + 8 gives Substring(8) = "ann". A
                // bare "deleted+" yields an empty subfilter that every Contains call matches, so
                // it behaves like "deleted".
                string subfilter = Filter.Substring(Filter.IndexOf("deleted+")+8);
                if (contactObject.Recovered)
                {
                    // This is a case-insensitive substring match on name, organization, numbers,
                    // email addresses and home pages, and a null organization counts as empty.
                    if (contactObject.FullName.Contains(subfilter, StringComparison.OrdinalIgnoreCase)
                        || (contactObject.Organization ?? string.Empty).Contains(subfilter, StringComparison.OrdinalIgnoreCase)
                        || contactObject.ContactNumbersText.Contains(subfilter, StringComparison.OrdinalIgnoreCase)
                        || contactObject.ContactEmailAddressesText.Contains(subfilter, StringComparison.OrdinalIgnoreCase)
                        || contactObject.ContactHomePagesText.Contains(subfilter, StringComparison.OrdinalIgnoreCase))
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
            }
            else if (Filter.StartsWith("all+"))
            {
                // For "all+ann", Substring(4) gives "ann", and the same field match runs without
                // requiring Recovered.
                string subfilter = Filter.Substring(Filter.IndexOf("all+") + 4);
                if (contactObject.FullName.Contains(subfilter, StringComparison.OrdinalIgnoreCase)
                    || (contactObject.Organization ?? string.Empty).Contains(subfilter, StringComparison.OrdinalIgnoreCase)
                    || contactObject.ContactNumbersText.Contains(subfilter, StringComparison.OrdinalIgnoreCase)
                    || contactObject.ContactEmailAddressesText.Contains(subfilter, StringComparison.OrdinalIgnoreCase)
                    || contactObject.ContactHomePagesText.Contains(subfilter, StringComparison.OrdinalIgnoreCase))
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
        /// Setting Source gives this view source a new View, so AllContacts returns a different
        /// ICollectionView after Contacts is replaced.
        /// </summary>
        internal CollectionViewSource CvsContacts { get; set; }

        /// <summary>
        /// "AllContacts" value.
        /// </summary>
        public ICollectionView AllContacts
        {
            get { return CvsContacts.View; }
        }

        public IContactsListView View { get; set; }

        /// <summary>
        ///     'Contacts' value.
        /// </summary>
        public ObservableCollection<Contact> Contacts {
            get { return contacts; }
            set {
                contacts = value;
                // The Filter handler stays attached to the view source, so the view built for the
                // new collection is filtered with the current Filter value.
                CvsContacts.Source = contacts;
                OnPropertyChanged("Contacts");
                // Raised because AllContacts now returns a new collection view that bindings must
                // pick up.
                OnPropertyChanged("AllContacts");
            }
        }

        /// <summary>
        ///      'SelectedContact' value.
        /// </summary>
        public Contact SelectedContact {
            get { return selectedContact; }
            set {
                selectedContact = value;
                OnPropertyChanged("SelectedContact");
            }
        }

        private string trialMessageText;
        /// <summary>
        /// "Trial Message Text" value.
        /// </summary>
        public string TrialMessageText {
            get { return trialMessageText; }
            set {
                trialMessageText = value;
                OnPropertyChanged("TrialMessageText");
            }
        }

        private bool trialMessageGridVisibility;
        /// <summary>
        /// "Trial Message Grid Visibility" value.
        /// </summary>
        public bool TrialMessageGridVisibility {
            get { return trialMessageGridVisibility; }
            set {
                trialMessageGridVisibility = value;
                OnPropertyChanged("TrialMessageGridVisibility");
            }
        }

        private bool isAllSelected;

        public bool IsAllSelected
        {
            get { return isAllSelected; }
            set
            {
                isAllSelected = value;
                OnPropertyChanged("IsAllSelected");
            }
        }

        private bool isToggleOn;

        /// <summary>
        /// "Is Toggle On" value.
        /// </summary>
        public bool IsToggleOn {
            get { return isToggleOn; }
            set {
                isToggleOn = value;
                OnPropertyChanged("IsToggleOn");
            }
        }

        #endregion Property(ies)

        #region Field(s)

        private ObservableCollection<Contact> contacts;
        private Contact selectedContact;

        #endregion Field(s)
    }
}
