/*
 * Holds one WhatsApp message with its sender and recipient ids, text, date and display flags, with
 * the same flag and export pattern as Message. Contact name and phone come from the linked
 * WhatsAppContact and are empty when no contact is set. Type is always derived from IsFromMe,
 * GetZMessageNumberOrEmpty extracts the number part of the relevant id, and IsEqual compares
 * content and id fields. The nested container class gives a list of these messages an XML root
 * element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using IPhoneRecovery.Models.Export;
using IPhoneRecovery.Models.Properties;
using IPhoneRecovery.Util;
using mbdbdump;
using PhoneNumbers;

namespace IPhoneRecovery.Models.Messages
{
    public class WhatsAppMessage : INotifyPropertyChanged, IRecoveryObject
    {

        [XmlIgnore]
        public bool IsActivated { get; set; }


        [XmlIgnore]
        public bool IsNotVisibleAndIsActivated { get { return !IsVisible && IsActivated; } private set { } }

        [XmlIgnore]
        public bool IsNotVisibleAndIsNotActivated { get { return !IsVisible && !IsActivated; } private set { } }


        [XmlIgnore]
        public long RowId { get; set; }

        [XmlIgnore]

        public WhatsAppContact WhatsAppContact { get; set; }

        /// <summary>
        /// Reads the contact's ZPartnerName. The empty setter keeps the property read/write for XML
        /// serialization while discarding incoming values.
        /// </summary>
        [CustomExport(OrderIndex = 1)]
        public string ContactFullName
        {
            get
            {
                if (WhatsAppContact != null)
                    return WhatsAppContact.ZPartnerName;
                return string.Empty;
            }
            set {} 
        }

        [CustomExport(OrderIndex = 2)]
        public string ContactPhone
        {
            get
            {
                if (WhatsAppContact != null)
                    return WhatsAppContact.Phone;
                return string.Empty;
            }
            set { }
        }

        /// <summary>
        /// Always computed from IsFromMe; unlike Message.Type there is no stored value, so the
        /// setter has no effect.
        /// </summary>
        [CustomExport(OrderIndex = 3)]
        public string Type
        {
            get
            {
                if (IsFromMe)
                    return "Sent";
                return "Received";
            }
            set
            {
            }
        }

        [XmlIgnore] public bool IsVisible { get; set; }

        [XmlIgnore] public bool IsNotVisible { get { return !IsVisible; } private set {} }
        
        [XmlIgnore]
        public bool HasAttachmentAndIsVisible
        {
            get { return HasAttachment && IsVisible; }
            private set { }
        }

        [XmlIgnore] public bool Recovered { get; set; }

        [XmlIgnore] public bool NotRecovered { get { return !Recovered; } private set { } }



        [XmlIgnore] public long ZPrimaryKey { get; set; }

         [CustomExport(OrderIndex = 4)]
        public string ZText { get; set; }

        [XmlIgnore] public double OriginalDate { get; set; }

        [XmlIgnore]
        private string _zmesssageDate;
        /// <summary>
        /// Null reads as an empty string through this property, but IsEqual compares the backing
        /// field, so there a null date and an empty date differ.
        /// </summary>
        [CustomExport(OrderIndex = 4)]
        public string Date
        {
            get
            {
                if (_zmesssageDate == null)
                {
                    return string.Empty;
                }
                return _zmesssageDate;
            }
            set { _zmesssageDate = value; }
        }

            [XmlIgnore] public bool IsFromMe { get; set; }

            [XmlIgnore] public bool IsNotFromMe { get { return !IsFromMe; } private set{} }

            [XmlIgnore] public bool IsFromMeAndRecovered { get { return IsFromMe && Recovered;  } }

            [XmlIgnore]
            public bool IsNotFromMeAndRecovered { get { return IsNotFromMe && Recovered; } }

            [XmlIgnore] public string ZFromJid { get; set; }

            [XmlIgnore] public string ZPushName { get; set; }

            [XmlIgnore] public string ZToJid { get; set; }

            [XmlIgnore] public string ZStandZAid { get; set; }

            [XmlIgnore] public WhatsAppMessageAttachment WhatsAppMessageAttachment { get; set; }

            [XmlIgnore]
            public bool HasAttachment
            {
                get { return !(WhatsAppMessageAttachment == null); }
 
            }

        public WhatsAppMessage() { }


        /// <summary>
        /// Takes ZFromJid when IsFromMe is set, otherwise ZToJid, and returns the part before the
        /// first "@", so "123@x" gives "123". A null id, an id without "@", or one starting with
        /// "@" gives an empty string, because the index must be greater than zero.
        /// </summary>
        public string GetZMessageNumberOrEmpty()
        {
            string senderOrReceiver = string.Empty;

            if (IsFromMe)
            {
                // Null is replaced by an empty string only for the search; Substring runs only
                // after a positive index shows the id is non-null.
                var indexOfLastMessageCharacter = (ZFromJid ?? string.Empty).IndexOf("@", StringComparison.Ordinal);

                if (indexOfLastMessageCharacter > 0)
                {
                    senderOrReceiver = ZFromJid.Substring(0, ZFromJid.IndexOf("@", StringComparison.Ordinal));
                }
            }
            else
            {
                var indexOfLastMessageCharacter = (ZToJid ?? string.Empty).IndexOf("@", StringComparison.Ordinal);

                if (indexOfLastMessageCharacter > 0)
                {
                    senderOrReceiver = ZToJid.Substring(0, ZToJid.IndexOf("@", StringComparison.Ordinal));
                }
            }
            return senderOrReceiver;
        }
        
        
        /// <summary>
        /// The argument must be a WhatsAppMessage or the cast throws. Comparison is ordinal, so
        /// case matters and two nulls match. RowId, ZPrimaryKey, IsFromMe and Recovered are not
        /// compared.
        /// </summary>
        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var message = (WhatsAppMessage) recoveryObject;

            if (string.CompareOrdinal(message.ZText, ZText) != 0)
                return false;
            if (string.CompareOrdinal(message._zmesssageDate, _zmesssageDate) != 0)
                return false;
            if (string.CompareOrdinal(message.ZFromJid, ZFromJid) != 0)
                return false;
            if (string.CompareOrdinal(message.ZToJid, ZToJid) != 0)
                return false;
            if (string.CompareOrdinal(message.ZStandZAid, ZStandZAid) != 0)
                return false;
            if (string.CompareOrdinal(message.ZPushName, ZPushName) != 0)
                return false;
            return true;
        }

        /// <summary>
        /// Serializes as a WhatsAppMessages root element, with each item written as a Message
        /// element.
        /// </summary>
        [XmlRoot("WhatsAppMessages")]
        public class WhatsAppMessagesContainer
        {
            [XmlElement("Message")]
            public List<WhatsAppMessage> Items { get; set; }
        }

        [XmlIgnore]
        private bool isChecked;

        /// <summary>
        /// The only property here that raises PropertyChanged, so bindings see check-state changes
        /// made in code.
        /// </summary>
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
        }    }
}
