/*
 * Holds the WhatsApp contact list for the list view and filters it by a mode string. Contacts live
 * in an ObservableCollection wrapped by a CollectionViewSource, whose Filter event runs
 * ApplyFilter for each contact. The filtered result is exposed as AllConversationContacts. Setting
 * Filter refreshes that view, which re-runs ApplyFilter, passes the mode into the contacts it
 * handles and may switch the view's license text. The other properties raise change notifications
 * for binding.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Models;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;

namespace IPhoneRecovery.WhatsAppModule.WhatsAppList
{
    public class WhatsAppListViewModel : BaseNotifyPropertyChanged, IWhatsAppListViewModel,IListViewModel
    {
        private readonly IRegionManager regionManager;
        private ObservableCollection<WhatsAppContact> conversationContacts;
        private WhatsAppContact selectedConversationContact;
        private string trialMessageText;
        private bool trialMessageGridVisibility;
        private readonly IEventAggregator eventAggregator;
        private string wallpaperPath;
        private string filter;
        private bool isToggleOn;
        private bool isAllSelected;

        public string HeaderInfo { get; set; }

        /// <summary>
        /// The view model first sets itself as the view's Model, then creates the collection view.
        /// ApplyFilter stays attached to CvsConversationContacts even when ConversationContacts is
        /// later replaced.
        /// </summary>
        public WhatsAppListViewModel(IWhatsAppListView view,IRegionManager regionManager,IEventAggregator eventAggregator)
        {
            View = view;
            View.Model = this;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            HeaderInfo = Properties.Resources.WhatsAppTitle;
            conversationContacts = new ObservableCollection<WhatsAppContact>();
            CvsConversationContacts = new CollectionViewSource();
            CvsConversationContacts.Source = conversationContacts;
            CvsConversationContacts.Filter += ApplyFilter;
        }

        public string Filter
        {
            get {
                return filter;
            }
            set
            {
                filter = value;
                OnFilterChanged();
            }
        }

        /// <summary>
        /// Refresh re-evaluates ApplyFilter for every contact. If the current item was filtered
        /// out, currency moves to the first remaining contact, or to none if the result is empty.
        /// Then, only while the view shows license text, SetLicenseText is given true for any
        /// filter starting with "deleted" (both "deleted" and "deleted+...") and false otherwise.
        /// </summary>
        private void OnFilterChanged()
        {
            CvsConversationContacts.View.Refresh();
            if (CvsConversationContacts.View.CurrentItem == null)
            {
                CvsConversationContacts.View.MoveCurrentToFirst();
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

        /// <summary>
        /// Runs once per contact in the source. Null or empty accepts every contact, "deleted"
        /// keeps contacts with deleted messages and "all" keeps every contact. "deleted+..." keeps
        /// contacts that have deleted messages and a non-empty AllWhatsAppMessages, and "all+..."
        /// keeps contacts with a non-empty AllWhatsAppMessages. A non-empty filter matching none of
        /// these sets neither Accepted nor the contact's Filter.
        /// </summary>
        private void ApplyFilter(object sender, FilterEventArgs e)
        {
            var messageContact = (WhatsAppContact)e.Item;
            //reset all messages and messagesContacts
            if (string.IsNullOrEmpty(Filter) || Filter.Length == 0)
            {
                messageContact.Filter = Filter;
                e.Accepted = true;
            }
            else
            {
                // Plain "deleted" is matched before the "deleted+" prefix, and like the other
                // modes it pushes the filter to the contact.
                if (Filter.Equals("deleted"))
                {
                    messageContact.Filter = Filter;
                    if (messageContact.ContainsDeletedMessage)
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
                    messageContact.Filter = Filter;
                    e.Accepted = true;
                }
                else if(Filter.StartsWith("deleted+"))
                {
                    // The filter is passed only to contacts that have deleted messages; rejected
                    // contacts keep their previous Filter.
                    if (messageContact.ContainsDeletedMessage)
                    {
                        messageContact.Filter = Filter;
                        // Emptiness is checked after the contact receives the filter, so the test
                        // reads the contact's state under the new string. Example: under
                        // "deleted+x", a contact with deleted messages but an empty
                        // AllWhatsAppMessages after assignment is hidden.
                        if (messageContact.AllWhatsAppMessages.IsEmpty)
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
                else if(Filter.StartsWith("all+"))
                {
                    messageContact.Filter = Filter;
                    if (messageContact.AllWhatsAppMessages.IsEmpty)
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

        /// <summary>
        /// Setting its Source produces a new View, which is why the ConversationContacts setter
        /// notifies AllConversationContacts too.
        /// </summary>
        internal CollectionViewSource CvsConversationContacts { get; set; }

        /// <summary>
        /// The filtered contacts, including the current-item tracking that OnFilterChanged adjusts.
        /// </summary>
        public ICollectionView AllConversationContacts
        {
            get { return CvsConversationContacts.View; }
        }

        public IWhatsAppListView View { get; set; }

        public string WallpaperPath
        {
            get { return wallpaperPath; }
            set
            {
                wallpaperPath = value;
                OnPropertyChanged("WallpaperPath");
            }
        }

        public ObservableCollection<WhatsAppContact> ConversationContacts
        {
            get
            {
                return conversationContacts;
            }
            // Replacing the collection repoints the collection view at it. The existing Filter
            // string stays set and ApplyFilter applies it to the new source.
            set
            {
                conversationContacts = value;
                CvsConversationContacts.Source = conversationContacts;
                OnPropertyChanged("ConversationContacts");
                OnPropertyChanged("AllConversationContacts");
            }
        }

        public WhatsAppContact SelectedConversationContact
        {
            get
            {
                return selectedConversationContact;
            }
            set
            {
                selectedConversationContact = value;
                OnPropertyChanged("SelectedConversationContact");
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
    }
}
