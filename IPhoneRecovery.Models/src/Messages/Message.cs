/*
 * Holds one text message, recovered or current, with its metadata, display flags and export
 * fields. Contact name, phone and email are read through the linked ConversationContact and are
 * empty strings when no contact is set. Properties marked CustomExport carry an OrderIndex from 1
 * to 7 and are not excluded from XML serialization, while most metadata and the derived flags are
 * marked XmlIgnore. IsEqual compares text, handle, date, direction and account fields, and only
 * IsChecked raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using IPhoneRecovery.Models.Export;
using IPhoneRecovery.Models.Properties;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.Messages
{
    public class Message : INotifyPropertyChanged, IRecoveryObject {


        [XmlIgnore] public bool IsActivated { get; set; }

        [XmlIgnore] public bool IsVisible { get; set; }

        /// <summary>
        /// The derived flags here are recomputed from IsVisible, IsActivated, Recovered and
        /// HasAttachment on each read. Their empty private setters discard any value, and none of
        /// them raises a change notification.
        /// </summary>
        [XmlIgnore] public bool IsNotVisible { get { return !IsVisible; } private set { } }

        [XmlIgnore] public bool IsNotVisibleAndIsActivated { get { return !IsVisible && IsActivated; } private set { } }

        [XmlIgnore] public bool IsNotVisibleAndIsNotActivated { get { return !IsVisible && !IsActivated; } private set { } }

        /// <summary>
        /// Combines !IsVisible with !Recovered.
        /// </summary>
        [XmlIgnore] public bool IsNotVisibleAndRetrieved { get { return !IsVisible && !Recovered; } private set { } }
        
        [XmlIgnore]
        public bool HasAttachmentAndIsVisible
        {
            get { return HasAttachment && IsVisible; }
            private set { }
        }

        [XmlIgnore] public bool IsSelected { get; set; }

        [XmlIgnore]
        public long RowId { get; set; }

        [XmlIgnore]
        public ConversationContact ConversationContact { get; set; }


        [XmlIgnore]
        public MessageAttachment MessageAttachment { get; set; }


        [XmlIgnore]
        public bool HasAttachment
        {
            get { return !(MessageAttachment == null); }
        }

        /// <summary>
        /// The empty setter makes the property public read/write, so XmlSerializer writes it out. A
        /// value read back in is discarded, and the getter keeps reading from the contact.
        /// </summary>
        [CustomExport(OrderIndex = 1)]
        public string ContactFullName
        {
            get
            {
                if(ConversationContact != null)
                    return ConversationContact.Name;
                return string.Empty;
            }
            set { }
        }


        [CustomExport(OrderIndex = 2)]
        public string ContactPhone
        {
            get
            {
                if (ConversationContact != null)
                    return ConversationContact.Phone;
                return string.Empty;
            }
            set { }
        }


        [CustomExport(OrderIndex = 3)]
        public string ContactEmail
        {
            get
            {
                if (ConversationContact != null)
                    return ConversationContact.Email;
                return string.Empty;
            }
            set { }
        }


        [XmlIgnore] public bool Recovered { get; set; }

        [XmlIgnore] public bool NotRecovered { get { return !Recovered; } private set {} }


        [XmlIgnore] public string Address { get; set; }

        [XmlIgnore] public string AccountGuid { get; set; }

        [XmlIgnore] public string Account { get; set; }

        [XmlIgnore] public string Guid { get; set; }

        [CustomExport(OrderIndex = 4)]
        public string Text { get; set; }


        [XmlIgnore] public double OriginalDate { get; set; }


        [XmlIgnore] public double OriginalDateRead { get; set; }


        [XmlIgnore] public double OriginalDateDelivered { get; set; }


        [XmlIgnore]
        private string _date;
        /// <summary>
        /// Never returns null: a null backing value reads as an empty string. This also affects
        /// IsEqual, which compares through this property.
        /// </summary>
        [CustomExport(OrderIndex = 5)]
        public string Date
        {
            get
            {
                if (_date == null)
                {
                    return string.Empty;
                }
                return _date;
            }
            set { _date = value; }
        }

        [XmlIgnore] public string DateRead { get; set; }

        [XmlIgnore] public string DateDelivered { get; set; }

        [CustomExport(OrderIndex = 6)]
        public string Service { get; set; }

        [XmlIgnore] public string Id { get; set; }

        [XmlIgnore] public string Country { get; set; }

        [XmlIgnore] public bool IsFromMe { get; set; }

        [XmlIgnore] public bool IsNotFromMe { get { return !IsFromMe; } private set {} }

        public bool IsFromMeAndRecovered { get { return IsFromMe && Recovered;  } }

        public bool IsNotFromMeAndRecovered { get { return IsNotFromMe && Recovered; } }

        [XmlIgnore] public string HandleId { get; set; }

        [XmlIgnore] public int? Flags { get; set; }
 

        /// <summary>
        /// Starts Date as an empty string rather than null.
        /// </summary>
        public Message()
        {
            _date = string.Empty;
        }

        /// <summary>
        /// True only when Date parses through DateUtils.StringToDateTime and the result is not
        /// later than the local current time. Any exception during parsing gives false, so an
        /// unparsable date counts as invalid.
        /// </summary>
        public bool IsValid()
        {
            try
            {
                var d = DateUtils.StringToDateTime(Date);
                if (DateTime.Now < d)
                    return false;
                return true;
            }
   
            catch (Exception)
            {
                return false;
            }
        }

        [XmlIgnore]
        private string _type;
         /// <summary>
         /// An explicitly set non-empty value wins. Otherwise the text comes from the localized
         /// resources, with IsFromMe choosing the sent or the received string.
         /// </summary>
         [CustomExport(OrderIndex = 7)]
        public string Type
        {
            get
            {
                if (string.IsNullOrEmpty(_type))
                {
                    if (IsFromMe)
                        return Resources.MessageTypeSentTo;
                    return Resources.MessageTypeReceivedFrom;
                }

                return _type;
            }
            set {  _type = value;}
        }

        /// <summary>
        /// Unlike Type, this ignores any stored value and always yields a fixed English word chosen
        /// by IsFromMe.
        /// </summary>
        [XmlIgnore]
        public string ExportTypeValidated
        {
            get
            {
                if (IsFromMe)
                    return "Sent";
                return "Received";
            }
            private set { }
        }


        /// <summary>
        /// The argument must be a Message or the cast throws. Strings are compared ordinally, so
        /// case counts and two nulls match. RowId, Recovered, Address, Id and the read and
        /// delivered dates are not compared, so two rows with different row ids can be equal. Date
        /// is compared through its getter, so a null date and an empty date match.
        /// </summary>
        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var message = (Message) recoveryObject;

            if (string.CompareOrdinal(message.Text, Text) != 0)
                return false;
            if (string.CompareOrdinal(message.HandleId, HandleId) != 0)
                return false;
            if (string.CompareOrdinal(message.Date, Date) != 0)
                return false;
            if (!message.IsFromMe.Equals(IsFromMe))
                return false;
            if (string.CompareOrdinal(message.Guid, Guid) != 0)
                return false;
            if (string.CompareOrdinal(message.Account, Account) != 0)
                return false;
            if (string.CompareOrdinal(message.AccountGuid, AccountGuid) != 0)
                return false;
            if (string.CompareOrdinal(message.Service, Service) != 0)
                return false;
            return true;
        }


        [XmlIgnore]
        private bool isChecked;

        [XmlIgnore]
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
