using System;
using System.ComponentModel;
using System.Xml.Serialization;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Models.Export;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.CallHistory
{
    /// <summary>
    /// One call from call_history.db (flags 4 incoming, 5 outgoing) or, from iOS 8 on,
    /// CallHistory.storedata (ZORIGINATED tells outgoing calls). An incoming call without duration
    /// was missed.
    /// </summary>
    public class CallHistory : INotifyPropertyChanged, IRecoveryObject
    {
        [XmlIgnore]
        public long RowId { get; set; }

        [XmlIgnore]
        public bool Recovered { get; set; }

        [XmlIgnore]
        public Contact Contact { get; set; }

        [CustomExport(OrderIndex = 2)]
        public string Address { get; set; }

        [CustomExport(OrderIndex = 3)]
        public string Date { get; set; }

        [XmlIgnore]
        public double OriginalDate { get; set; }

        [XmlIgnore]
        public long? Duration { get; set; }

        [XmlIgnore]
        public int? Flags { get; set; }

        [XmlIgnore]
        public long ContactRowId { get; set; }

        [XmlIgnore]
        public string MobileCountryCode { get; set; }

        [XmlIgnore]
        public string MobileNetworkCode { get; set; }

        [XmlIgnore]
        public long ZFaceTimeData { get; set; }

        [XmlIgnore]
        public bool? ZOriginated { get; set; }

        [XmlIgnore]
        public bool Read { get; set; }

        /// <summary>
        /// "Outgoing", "Incoming" or "Missed"; a hyphen when the record carries no direction.
        /// </summary>
        [CustomExport(OrderIndex = 1)]
        public string FlagStatus
        {
            get
            {
                if (!ZOriginated.HasValue && !Flags.HasValue)
                    return StringUtils.EmptyStringHyphen;

                var outgoing = ZOriginated.HasValue ? ZOriginated.Value : (Flags.Value & 1) == 1;
                if (outgoing)
                    return "Outgoing";
                return Duration.GetValueOrDefault() > 0 ? "Incoming" : "Missed";
            }
            set { }
        }

        /// <summary>
        /// The duration as hh:mm:ss, for example 125 seconds gives "00:02:05"; a hyphen when
        /// unknown.
        /// </summary>
        [CustomExport(OrderIndex = 4)]
        public string DurationLabel
        {
            get
            {
                if (!Duration.HasValue)
                    return StringUtils.EmptyStringHyphen;
                return TimeSpan.FromSeconds(Duration.Value).ToString(@"hh\:mm\:ss");
            }
            set { }
        }

        [CustomExport(OrderIndex = 5)]
        public string MobileCountryCodeLabel
        {
            get { return string.IsNullOrEmpty(MobileCountryCode) ? StringUtils.EmptyStringHyphen : MobileCountryCode; }
            set { }
        }

        [CustomExport(OrderIndex = 6)]
        public string MobileNetworkCodeLabel
        {
            get { return string.IsNullOrEmpty(MobileNetworkCode) ? StringUtils.EmptyStringHyphen : MobileNetworkCode; }
            set { }
        }

        /// <summary>
        /// FlagStatus for the export server, which takes no hyphen: an unknown direction is empty.
        /// </summary>
        [XmlIgnore]
        public string ExportFlagStatusValidated
        {
            get { return FlagStatus == StringUtils.EmptyStringHyphen ? string.Empty : FlagStatus; }
        }

        /// <summary>
        /// DurationLabel for the export server: an unknown duration counts as "00:00:00".
        /// </summary>
        [XmlIgnore]
        public string ExportDurationLabelValidated
        {
            get { return TimeSpan.FromSeconds(Duration.GetValueOrDefault()).ToString(@"hh\:mm\:ss"); }
        }

        /// <summary>
        /// Calls match on address, date and duration, compared ordinally. A non-CallHistory
        /// argument throws InvalidCastException.
        /// </summary>
        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var callHistory = (CallHistory)recoveryObject;

            if (string.CompareOrdinal(callHistory.Address, Address) != 0)
                return false;
            if (string.CompareOrdinal(callHistory.Date, Date) != 0)
                return false;
            return callHistory.Duration == Duration;
        }

        [XmlIgnore]
        private bool isChecked;

        [XmlIgnore]
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
