/*
 * Presents conversation contacts through a CollectionViewSource whose filter is driven by the
 * Filter string. Setting Filter refreshes the view, which calls ApplyFilter for each contact. That
 * method decides whether the contact is shown and also pushes the filter into the contact, so the
 * contact narrows its own messages. After the refresh the first contact becomes current if the old
 * current item dropped out, and the view's license text is updated while it is visible. Replacing
 * ConversationContacts rebinds the view and notifies both collection properties.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Models.Messages;
using Application = System.Windows.Application;

namespace IPhoneRecovery.MessagesModule.MessagesList
{
    public class MessagesListViewModel : BaseNotifyPropertyChanged, IMessagesListViewModel
    {
        private readonly Microsoft.Practices.Composite.Regions.IRegionManager regionManager;

        #region Constructor
        public MessagesListViewModel(IMessagesListView view, Microsoft.Practices.Composite.Regions.IRegionManager regionManager)
        {
            // The view and this model refer to each other; the view must already exist, because
            // its Model is set here.
            View = view;
            View.Model = this;

            this.regionManager = regionManager;
            HeaderInfo = Properties.Resources.MessagesTitle;

            // The collection view wraps this instance; replacing ConversationContacts later
            // rebinds it to the new collection.
            conversationContacts = new ObservableCollection<ConversationContact>();
            CvsConversationContacts = new CollectionViewSource();
            CvsConversationContacts.Source = conversationContacts;
            CvsConversationContacts.Filter += ApplyFilter;
        }
        #endregion

        public String HeaderInfo { get; set; }

        private String filter;
        /// <summary>
        /// The setter has no equality check, so assigning the same value filters everything again.
        /// </summary>
        public String Filter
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

        /// <summary>
        /// Refresh reruns ApplyFilter for every contact. If the current item was filtered out, the
        /// view has no current item, so it moves to the first one left; on an empty view the
        /// current item stays null.
        /// </summary>
        private void OnFilterChanged()
        {
            CvsConversationContacts.View.Refresh();
            if (CvsConversationContacts.View.CurrentItem == null)
            {
                CvsConversationContacts.View.MoveCurrentToFirst();
            }

            // Filter values starting with "deleted", such as "deleted" or "deleted+x", set the
            // license text to true, and all other values set it to false.
            if (View.IsLicenseTextVisible())
            {
                // This check runs only while the license text is showing; a null Filter counts
                // as not deleted.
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
        /// Filter cases, traced: null, empty and "all" accept every contact; "deleted" accepts only
        /// contacts with a deleted message; "deleted+x" and "all+x" accept a contact only if its
        /// AllMessages is non-empty after it takes the filter, and "deleted+x" first requires a
        /// deleted message. Any other value matches no branch, so Accepted keeps its default of
        /// true and the contact's Filter is left as it was.
        /// </summary>
        private void ApplyFilter(object sender, FilterEventArgs e)
        {
            // A direct cast: the source must hold only ConversationContact items, or this throws.
            var conversationContactFiltered = (ConversationContact)e.Item;

            if (String.IsNullOrEmpty(Filter) || Filter.Length == 0)
            {
                // The filter is pushed into each contact so that the contact can narrow its own
                // AllMessages. The plain "deleted" case pushes it as well, so no contact keeps
                // the filter it had before.
                conversationContactFiltered.Filter = Filter;
                e.Accepted = true;
            }
            else
            {
                if (Filter.Equals("deleted"))
                {
                    conversationContactFiltered.Filter = Filter;
                    if (conversationContactFiltered.ContainsDeletedMessage)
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
                    conversationContactFiltered.Filter = Filter;
                    e.Accepted = true;
                }
                else if (Filter.StartsWith("deleted+"))
                {
                    // A contact without deleted messages is rejected before it receives the
                    // filter.
                    if (conversationContactFiltered.ContainsDeletedMessage)
                    {
                        conversationContactFiltered.Filter = Filter;

                        // IsEmpty is read after the filter is pushed, so it reflects the contact's
                        // narrowed messages; a contact whose filter keeps none of its messages is
                        // hidden.
                        if (conversationContactFiltered.AllMessages.IsEmpty)
                        {
                            e.Accepted = false;
                        }
                        else
                        {
                            e.Accepted = true;
                        }

                    }
                    else
                    {
                        e.Accepted = false;
                    }
                }
                else if (Filter.StartsWith("all+"))
                {
                        conversationContactFiltered.Filter = Filter;

                        if (conversationContactFiltered.AllMessages.IsEmpty)
                        {
                            e.Accepted = false;
                        }
                        else
                        {
                            e.Accepted = true;
                        }
                }
            }
        }

        internal CollectionViewSource CvsConversationContacts { get; set; }
        /// <summary>
        /// Not cached: it returns whatever view the CollectionViewSource holds now, and that view
        /// changes when Source is replaced.
        /// </summary>
        public ICollectionView AllConversationContacts { get { return CvsConversationContacts.View; } }

        #region IMessagesListViewModel Members

        public IMessagesListView View { get; set; }
        private ObservableCollection<ConversationContact> conversationContacts;
        public ObservableCollection<ConversationContact> ConversationContacts
        {
            get { return conversationContacts; }
            set
            {
                conversationContacts = value;
                // A new Source makes the CollectionViewSource build a new view, so
                // AllConversationContacts is announced again along with the collection; the Filter
                // handler stays attached to the CollectionViewSource.
                CvsConversationContacts.Source = conversationContacts;
                OnPropertyChanged("ConversationContacts");
                OnPropertyChanged("AllConversationContacts");
            }
        }

        private ConversationContact selectedConversationContact;
        /// <summary>
        /// Setting this does not move the collection view's current item; the two are kept
        /// separately.
        /// </summary>
        public ConversationContact SelectedConversationContact
        {
            get { return selectedConversationContact; }
            set
            {
                selectedConversationContact = value;
                OnPropertyChanged("SelectedConversationContact");
            }
        }

        private String trialMessageText;
        public String TrialMessageText
        {
            get { return trialMessageText; }
            set
            {
                trialMessageText = value;
                OnPropertyChanged("TrialMessageText");
            }
        }

        private bool trialMessageGridVisibility;
        public bool TrialMessageGridVisibility
        {
            get { return trialMessageGridVisibility; }
            set
            {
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

        public bool IsToggleOn
        {
            get { return isToggleOn; }
            set
            {
                isToggleOn = value;
                OnPropertyChanged("IsToggleOn");
            }
        }

        #endregion
    }
}
