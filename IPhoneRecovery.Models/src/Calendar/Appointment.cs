/*
 * Holds one calendar appointment recovered from a device backup, with display and export text
 * derived from its raw fields. A loader fills the plain properties, then the computed getters turn
 * the time-zone marker, the birthday flag and the nullable times into strings on each read. Most
 * members carry XmlIgnore, so XML serialization carries only the public read/write Subject,
 * Location, Description and LocationTitle. CustomExport indexes mark the columns for a separate
 * export path. Only IsChecked raises PropertyChanged, which lets a bound list track selection.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System;
using IPhoneRecovery.Models.Properties;
using IPhoneRecovery.Models.Export;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.Calendar
{
    public class Appointment : INotifyPropertyChanged, IRecoveryObject
    {

        #region Recovery Fields

        [XmlIgnore]
        public long RowId { get; set; }

        #region RecoveryObject Members

        /// <summary>
        /// Matches by Summary, StartTimeZone and OriginalStartDate only, so two rows differing in
        /// times, location or ids still count as equal.
        /// </summary>
        public bool IsEqual( IRecoveryObject recoveryObject )
        {
            // A hard cast, so passing any other IRecoveryObject type throws InvalidCastException
            // instead of returning false.
            var ap = (Appointment) recoveryObject;
            // CompareOrdinal treats two nulls as equal and null as unequal to any string, so
            // missing values compare consistently.
            if ( string.CompareOrdinal( ap.Summary, Summary ) != 0 )
                return false;
            if ( string.CompareOrdinal( ap.StartTimeZone, StartTimeZone ) != 0 )
                return false;
            if ( string.CompareOrdinal( ap.OriginalStartDate, OriginalStartDate ) != 0 )
                return false;
            return true;
        } // public bool IsEqual( IRecoveryObject recoveryObject )

        [XmlIgnore]
        public bool Recovered { get; set; }

        [XmlIgnore]
        public bool NotRecovered
        {
            get { return ! Recovered; }

            // The empty private setter discards every write; the value is always the inverse of
            // Recovered.
            private set {}
        }

        [XmlIgnore]
        public string Summary { get; set; }

        [XmlIgnore]
        public string ShortSummary { get; set; }

        [CustomExport( OrderIndex = 5 )]
        public string Description { get; set; }

        [XmlIgnore]
        public string ShortDescription { get; set; }

        [XmlIgnore]
        public string StartTimeZone { get; set; }

        [XmlIgnore]
        public string StartTimeZoneText
        {
            get
            {
                // "_float" marks a floating event with no fixed zone, so it shows as an empty
                // zone, the same as a null zone.
                if ( StartTimeZone == null || StartTimeZone.Equals( "_float" ) )
                    return string.Empty;

                return StartTimeZone;
            }
        }

        [XmlIgnore]
        public bool AllDay { get; set; }

        [CustomExport( OrderIndex = 2 )]
        public string LocationTitle { get; set; }

        [XmlIgnore]
        public long? LocationId { get; set; }

        [XmlIgnore]
        public long? LocationLatitude { get; set; }

        [XmlIgnore]
        public long? LocationLongitude { get; set; }

        [XmlIgnore]
        public long? CalendarId { get; set; }

        [XmlIgnore]
        public string CalendarName { get; set; }

        [XmlIgnore]
        public string Url { get; set; }

        [XmlIgnore]
        public string Color { get; set; }

        [XmlIgnore]
        public string UniqueIdentifier { get; set; }

        [XmlIgnore]
        public bool BirthDayEvent { get; set; }

        [XmlIgnore]
        public string OriginalStartDate { get; set; }

        public Appointment()
        {
            // Starting Url as empty makes UrlShort return an empty string until a loader sets a
            // real address.
            Url = string.Empty;
            BirthDayEvent = false;
        }

        [XmlIgnore]
        public string UrlShort
        {
            get
            {
                if ( ! string.IsNullOrEmpty( Url ) )
                {
                    // A 15-character Url is returned unchanged, while a 20-character one goes
                    // through ClearUrl with "..." appended.
                    if ( Url.Length > 15 )
                        return Url.ClearUrl()+"...";
                    return Url;
                }
                return string.Empty;
            }
            // Writes are ignored; the text is always recomputed from Url.
            set { }

        }

        [XmlIgnore]
        public string AppointmentAllDayLabel
        {
            get
            {
                if (AllDay)
                {
                    return Resources.AppointmentAllDayYes;
                }
                else
                return Resources.AppointmentAllDayNo;
            }
        }

        #endregion

        /// <summary>
        /// XmlIgnore on private fields has no effect, because XmlSerializer reads only public
        /// members.
        /// </summary>
        [XmlIgnore]
        private int _appointmentID;

        [XmlIgnore]
        public int AppointmentID
        {
            get { return _appointmentID; }
            set
            {
                // The compare before assigning raises no notification, so the result is the same
                // as a plain assignment.
                if ( _appointmentID != value )
                {
                    _appointmentID = value;
                }
            }
        }

        [XmlIgnore]
        private string _subject;

        [CustomExport( OrderIndex = 1 )]
        public string Subject
        {
            get { return _subject; }
            set
            {
                if ( !string.Equals( _subject, value ) )
                {
                    _subject = value;
                }
            }
        }

        [XmlIgnore]
        private string _location;

        [CustomExport( OrderIndex = 5 )]
        public string Location
        {
            get { return _location; }
            set
            {
                if ( !string.Equals( _location, value ) )
                {
                    _location = value;
                }
            }
        }

        [XmlIgnore]
        private string _details;

        [XmlIgnore]
        public string Details
        {
            get { return _details; }
            set
            {
                if ( !string.Equals( _details,  value ) )
                {
                    _details = value;
                }
            }
        }

        [XmlIgnore]
        private DateTime? _startTime;

        [XmlIgnore]
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                if ( ! _startTime.Equals( value ) )
                {
                    _startTime = value;
                }
            }
        }

        [XmlIgnore]
        private DateTime? _endTime;

        [XmlIgnore]
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                if ( ! _endTime.Equals( value ) )
                {
                    _endTime = value;
                }
            }
        }

        [XmlIgnore]
        private DateTime? _lastModifiedTime;

        [XmlIgnore]
        public DateTime? LastModifiedTime
        {
            get { return _lastModifiedTime; }
            set
            {
                if ( ! _lastModifiedTime.Equals( value ) )
                {
                    _lastModifiedTime = value;
                }
            }
        }

        [XmlIgnore]
        private DateTime? _creationDate;

        [XmlIgnore]
        public DateTime? CreationDate
        {
            get { return _creationDate; }
            set
            {
                if ( _creationDate != value )
                {
                    _creationDate = value;
                }
            }
        }

        /// <summary>
        /// With no public setter, XmlSerializer leaves this out, and only the CustomExport path
        /// sees it.
        /// </summary>
        [CustomExport( OrderIndex = 3 )]
        public string StartDateText
        {
            get
            {
                if ( StartTime != null )
                {
                    // A null or empty zone skips the short format and falls through to the full
                    // date and time.
                    if ( !string.IsNullOrEmpty( StartTimeZone ) )
                    {
                        // Birthdays and floating events use the day-and-month form, because their
                        // clock time is not fixed.
                        if ( BirthDayEvent || StartTimeZone.Equals( "_float" ) )
                        {
                            return StartTime.Value.DateTimeToStringDayMonth();
                        }
                    }
                    return StartTime.Value.DateTimeToString();
                }
                return string.Empty;
            }
        }

        [XmlIgnore]
        public string StartDateTextExport
        {
            get
            {
                if ( StartTime != null )
                {
                    if ( !string.IsNullOrEmpty( StartTimeZone ) )
                    {
                        if ( BirthDayEvent || StartTimeZone.Equals( "_float" ) )
                        {
                            // Both branches give the same server export format, so the result
                            // depends only on whether StartTime is set.
                            return StartTime.Value.DateTimeToShortStringForExportToServer();
                        }
                    }
                    return StartTime.Value.DateTimeToShortStringForExportToServer();
                }
                return string.Empty;
            }
        }

        [CustomExport( OrderIndex = 4 )]
        public string EndDateText
        {
            get
            {
                if ( EndTime != null )
                {
                    // The end date reads the start's zone, and calling Equals on the literal keeps
                    // a null StartTimeZone from throwing. Unlike StartDateText, this check does
                    // not need the zone to be non-empty first.
                    if ( BirthDayEvent || "_float".Equals( StartTimeZone ) )
                    {
                        return EndTime.Value.DateTimeToStringDayMonth();
                    }
                    return EndTime.Value.DateTimeToString();
                }
                return string.Empty;
            }
        }

        [XmlIgnore]
        public string EndDateTextExport
        {
            get
            {
                if ( EndTime != null )
                {
                    // As with the start export, both branches give the same short export string.
                    if ( BirthDayEvent || "_float".Equals( StartTimeZone ) )
                    {
                        return EndTime.Value.DateTimeToShortStringForExportToServer();
                    }
                    return EndTime.Value.DateTimeToShortStringForExportToServer();
                }
                return string.Empty;
            }
        }


        #region Cheking fields

        [XmlIgnore]
        private bool isChecked;

        [XmlIgnore]
        public bool IsChecked
        {
            get { return isChecked; }
            // This is the only setter that raises PropertyChanged, so a bound checkbox or
            // selection count updates as soon as a user toggles it. It raises the event even when
            // the value does not change.
            set
            {
                isChecked = value;
                OnPropertyChanged( "IsChecked" );
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged( string propertyName )
        {
            // Copying the delegate to a local keeps a subscriber leaving between the null check
            // and the call from causing a NullReferenceException.
            var handler = PropertyChanged;
            if ( handler != null )
            {
                handler( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        #endregion

    }
}
