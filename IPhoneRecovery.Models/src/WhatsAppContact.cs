/*
 * Holds one WhatsApp chat partner's exported columns and messages, and presents the messages
 * through a CollectionViewSource whose view the UI binds to as AllWhatsAppMessages. Setting Filter
 * refreshes that view, which runs ApplyFilter on each message to choose all, recovered-only, or
 * text-matching messages. Assigning a new WhatsAppMessages collection repoints the view source and
 * notifies both the collection and the view property.
 */
using IPhoneRecovery.Util;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Data;
using System.Linq;
using IPhoneRecovery.Models.Export;

namespace IPhoneRecovery.Models
{
    public class WhatsAppContact: INotifyPropertyChanged
    {
        #region DB Columns
        [CustomExport]
        public bool Recovered { get; set; }

        public bool NotRecovered
        {
            get => !Recovered;
            private set
            {}
        }
        [CustomExport]
        public string ZContactJID { get; set; }
        [CustomExport]
        public string Phone { get; set; }
        [CustomExport]
        public string ZPartnerName { get; set; }

        [CustomExport]
        public string ZContactProfileBitmapImage { get; set; }
        

        #endregion

        #region Helper Properties

        ObservableCollection<Messages.WhatsAppMessage> whatsAppMessages;

        /// <summary>
        /// With XmlElement on a collection, XmlSerializer writes each message as a repeated
        /// WhatsAppMessage element directly under the contact, with no wrapper element.
        /// </summary>
        [XmlElement("WhatsAppMessage")]
        public ObservableCollection<Messages.WhatsAppMessage> WhatsAppMessages
        {
            get => whatsAppMessages;
            set
            {
                whatsAppMessages = value;
                // The view source must follow the new collection; otherwise AllWhatsAppMessages
                // would keep showing the old messages.
                CvsWhatsAppMessages.Source = whatsAppMessages;
                OnPropertyChanged("WhatsAppMessages");
                // AllWhatsAppMessages is derived from the view source, so its bindings are told to
                // read it again too.
                OnPropertyChanged("AllWhatsAppMessages");
            }
        }

        public bool ContainsDeletedMessage { get; set; }
        public bool NotContainsDeletedMessage
        {
            get => !ContainsDeletedMessage;
            private set
            {}
        }
        #endregion

        #region Collection
        /// <summary>
        /// The view source is bound to this first collection instance; a collection assigned later
        /// through WhatsAppMessages replaces it in the view.
        /// </summary>
        public WhatsAppContact()
        {
            whatsAppMessages = new ObservableCollection<Messages.WhatsAppMessage>();
            CvsWhatsAppMessages = new CollectionViewSource();
            CvsWhatsAppMessages.Source = whatsAppMessages;
            // The filter handler is attached once here and stays on the same CollectionViewSource
            // when the collection is replaced.
            CvsWhatsAppMessages.Filter += ApplyFilter;
        }

        string filter;
        bool isChecked;



        public string Filter
        {
            get => filter;
            set
            {
                filter = value;
                OnFilterChanged();
            }
        }

        /// <summary>
        /// Refresh makes the view run ApplyFilter again for every message in the current source.
        /// </summary>
        void OnFilterChanged()
        {
            CvsWhatsAppMessages.View.Refresh();
        }

        /// <summary>
        /// A null or empty filter, or "all", accepts everything, and "deleted" accepts recovered
        /// messages only. "deleted+" and "all+" apply the same choice and also require ZText to
        /// contain the rest of the string, ignoring case: "all+hi" has IndexOf 0, plus 4, so the
        /// search text is "hi". A filter matching none of these leaves Accepted at its default of
        /// true. The exact "deleted" test comes before the "deleted+" prefix test, so those cases
        /// do not overlap.
        /// </summary>
        void ApplyFilter(object sender, FilterEventArgs e)
        {
            var message = (Messages.WhatsAppMessage) e.Item;

            if (string.IsNullOrEmpty(Filter) || Filter.Length == 0)
                e.Accepted = true;

            else if (Filter.Equals("deleted"))
                e.Accepted = message.Recovered ? true : false;
            else if (Filter.Equals("all"))
                e.Accepted = true;

            else if (Filter.StartsWith("deleted+"))
            {
                var searchText = Filter.Substring(Filter.IndexOf("deleted+") + 8);
                e.Accepted = message.Recovered && message.ZText.Contains(searchText, StringComparison.OrdinalIgnoreCase) 
                    ? true : false;
            }
            else if (Filter.StartsWith("all+"))
            {
                var searchText = Filter.Substring(Filter.IndexOf("all+") + 4);
                e.Accepted = message.ZText.Contains(searchText, StringComparison.OrdinalIgnoreCase) ? true : false;
            }         
        }

        internal CollectionViewSource CvsWhatsAppMessages { get; set; }

        /// <summary>
        /// Returns the current view of the view source, so it reflects both the latest assigned
        /// collection and the filter.
        /// </summary>
        public ICollectionView AllWhatsAppMessages
        {
            get { return CvsWhatsAppMessages.View; }
        }
        #endregion

        #region Savechanges
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }
        #endregion

        #region Property Change Notifications
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
