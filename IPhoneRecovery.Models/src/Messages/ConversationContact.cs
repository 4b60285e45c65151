/*
 * Groups one conversation's participant details with its messages and exposes a filtered view of
 * those messages for WPF binding. Names, PhoneNumbers and Emails are joined into comma-separated
 * strings on each read, and Message reads those strings for its export fields. The messages
 * collection is the Source of a CollectionViewSource whose Filter handler is ApplyFilter. Setting
 * Filter refreshes the view, so ApplyFilter runs again for each message. Replacing Messages
 * re-points that source and raises change notifications for both Messages and AllMessages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Data;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.Messages
{
    public class ConversationContact : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store shared with CvsMessages.Source; the constructor and the Messages setter
        /// keep the two pointing at the same collection.
        /// </summary>
        private ObservableCollection<Message> messages;
        private string filter;
        private bool isChecked;

        public List<string> Names { get; set; }

        public List<ContactPhoneNumber> PhoneNumbers { get; set; }

        public List<string> Emails { get; set; }

        /// <summary>
        /// Joins Names with commas and no spaces, e.g. ["Ann", "Bob"] gives "Ann,Bob", and an empty
        /// list gives an empty string. The string is rebuilt on every read, and no change
        /// notification is raised when the list changes.
        /// </summary>
        public string Name
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < Names.Count; i++)
                {
                    if (i == 0)
                    {
                        sb.Append(Names.ElementAt(i));
                    }
                    else
                    {
                        sb.Append("," + Names.ElementAt(i));
                    }
                 }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Same comma join as Name, over the PhoneNumber of each entry in PhoneNumbers.
        /// </summary>
        public string Phone
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < PhoneNumbers.Count; i++)
                {
                    if (i == 0)
                    {
                        sb.Append(PhoneNumbers.ElementAt(i).PhoneNumber);
                    }
                    else
                    {
                        sb.Append("," + PhoneNumbers.ElementAt(i).PhoneNumber);
                    }
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// Returns only the first entry's number, or an empty string when the list is empty.
        /// </summary>
        public string PhoneFirst
        {
            get
            {
                new StringBuilder();
                if (PhoneNumbers.Count > 0)
                {
                    return PhoneNumbers.ElementAt(0).PhoneNumber;
                }
                return "";
            }
        }
        public string Email
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < Emails.Count; i++)
                {
                    if (i == 0)
                    {
                        sb.Append(Emails.ElementAt(i));
                    }
                    else
                    {
                        sb.Append("," + Emails.ElementAt(i));
                    }
                }
                return sb.ToString();
            }
        }

        public long HandleRowId { get; set; }

        public long GroupId { get; set; }

        public long ChatId { get; set; }

        public string PhoneNumberHandleId { get; set; }

        public List<string> RowIds { get; set; }

        public bool ContainsDeletedMessage { get; set; }

        /// <summary>
        /// Always the inverse of ContainsDeletedMessage; the setter discards its value.
        /// </summary>
        public bool NotContainsDeletedMessage { get { return !ContainsDeletedMessage; } private set {} }

        public ObservableCollection<Message> Messages {
            get { return messages; }
            // The view source is re-pointed before the AllMessages notification, so bindings that
            // re-read AllMessages get a view over the new collection.
            set
            {
                messages = value;
                CvsMessages.Source = messages;
                OnPropertyChanged("Messages");
                OnPropertyChanged("AllMessages");
            }
        }

        /// <summary>
        /// Creates every list and the message collection, so the joined getters and the filter work
        /// on a new instance before any data is assigned.
        /// </summary>
        public ConversationContact()
        {
            PhoneNumbers = new List<ContactPhoneNumber>();
            Emails = new List<string>();
            Names = new List<string>();
            messages = new ObservableCollection<Message>();
            RowIds = new List<string>();

            CvsMessages = new CollectionViewSource();
            CvsMessages.Source = messages;
            CvsMessages.Filter += ApplyFilter;
        }


        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                // The value is stored before the refresh because ApplyFilter reads the Filter
                // property, not the value passed in.
                filter = value;
                OnFilterChanged();
            }
        }


        private void OnFilterChanged()
        {
                CvsMessages.View.Refresh();
        }

        /// <summary>
        /// Decides per message whether it appears in AllMessages. A null or empty Filter, or "all",
        /// accepts everything, and "deleted" accepts only messages with Recovered set. A "deleted+"
        /// or "all+" prefix adds a case-insensitive search for the rest of the string in the
        /// message text; under "deleted+" only recovered messages can match. The exact checks use
        /// Equals, so "deleted+x" reaches the prefix branch. Any other filter string leaves
        /// e.Accepted unchanged.
        /// </summary>
        private void ApplyFilter(object sender, FilterEventArgs e)
        {
            var message = (Message)e.Item;

            if (string.IsNullOrEmpty(Filter) || Filter.Length == 0)
            {
                e.Accepted = true;
                }
            else
            {
                if (Filter.Equals("deleted"))
                {
                    if (message.Recovered)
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
                    // Takes the text after the prefix: for "deleted+hi" the prefix is at index 0,
                    // so Substring(8) gives "hi".
                    string filterTemp = Filter.Substring(Filter.IndexOf("deleted+") + 8);
                    if (message.Recovered)
                    {
                        if (message.Text.Contains(filterTemp, StringComparison.OrdinalIgnoreCase))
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
                    string filterTemp = Filter.Substring(Filter.IndexOf("all+") + 4);
                    if (message.Text.Contains(filterTemp, StringComparison.OrdinalIgnoreCase))
                    {
                        e.Accepted = true;
                    }
                    else
                    {
                        e.Accepted = false;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the view over the current messages; AllMessages exposes its View for binding.
        /// </summary>
        internal CollectionViewSource CvsMessages { get; set; }

        public ICollectionView AllMessages
        {
            get
            {
                return CvsMessages.View;
            }
        }


        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
