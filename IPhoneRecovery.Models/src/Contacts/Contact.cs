/*
 * Models one recovered address-book contact for display, checkbox selection and export. The string
 * name and date fields and the detail lists are filled from outside; the computed text properties
 * read them on each get and build display strings (tab-like spacing, one line per entry) or export
 * strings (hyphen-joined, marked with CustomExport OrderIndex 1 to 9). The profile picture is
 * decoded on a BackgroundWorker from the first ContactProfileImages URI and pushed back through
 * the ContactProfileBitmapImage setter, whose change notification makes bindings swap the default
 * avatar for the loaded image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using IPhoneRecovery.Models.Export;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.Contacts
{
    public class Contact : INotifyPropertyChanged, IRecoveryObject
    {
        #region Constructor

        /// <summary>
        /// Every detail list starts empty so the text getters can enumerate them and check Count
        /// without a null test.
        /// </summary>
        public Contact()
        {
            ContactAddresses = new List<ContactAddress>();
            ContactEmailAddresses = new List<ContactEmailAddress>();
            ContactNumbers = new List<ContactNumber>();
            ContactHomePages = new List<ContactHomePage>();
            ContactProfileImages = new List<Uri>();
            IsDisplayAllContact = false;
        }

        #endregion

        #region Properties

        #region Helper Properties

        /// <summary>
        /// XmlSerializer writes public read/write properties unless they carry XmlIgnore, so the
        /// few properties without it (Organization, FullName and the CustomExport text properties)
        /// are the only contact data that reaches XML output.
        /// </summary>
        [XmlIgnore] public bool IsDisplayAllContact { get; set; }

        [XmlIgnore]
        private bool isChecked;

        /// <summary>
        /// Raises PropertyChanged so a bound checkbox and the view see selection changes; Recovered
        /// below raises nothing.
        /// </summary>
        [XmlIgnore]
        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        [XmlIgnore]
        public bool Recovered { get; set; }

        [XmlIgnore]
        public bool NotRecovered
        {
            get => !Recovered;
            private set { }
        }

        [XmlIgnore] public List<Uri> ContactProfileImages { get; set; }

        [XmlIgnore] public List<ContactAddress> ContactAddresses { get; set; }

        [XmlIgnore] public List<ContactEmailAddress> ContactEmailAddresses { get; set; }

        [XmlIgnore] public List<ContactNumber> ContactNumbers { get; set; }

        [XmlIgnore] public List<ContactHomePage> ContactHomePages { get; set; }

        #endregion

        #region DB Columns

        [XmlIgnore] public long RowId { get; set; }

        [XmlIgnore] public string Guid { get; set; }

        [XmlIgnore] public string JobTitle { get; set; }

        [XmlIgnore] public string FirstName { get; set; }

        [XmlIgnore] public string MiddleName { get; set; }

        [XmlIgnore] public string LastName { get; set; }

        [XmlIgnore] public string ImageUri { get; set; }

        [XmlIgnore] public string CreationDate { get; set; }

        [XmlIgnore] public double OriginalCreationDate { get; set; }

        [XmlIgnore] public string ModificationDate { get; set; }

        [XmlIgnore] public double OriginalModificationDate { get; set; }

        [XmlIgnore] public string FirstPhonetic { get; set; }

        [XmlIgnore] public string MiddlePhonetic { get; set; }

        [XmlIgnore] public string LastPhonetic { get; set; }

        [CustomExport(OrderIndex = 2)]
        public string Organization { get; set; }

        [XmlIgnore] public string Department { get; set; }

        [XmlIgnore] public string Note { get; set; }

        [XmlIgnore] public string Birthday { get; set; }

        [XmlIgnore] public string Nickname { get; set; }

        [XmlIgnore] public string Prefix { get; set; }

        [XmlIgnore] public string Suffix { get; set; }

        [XmlIgnore] public string DisplayName { get; set; }

        [XmlIgnore] public string ExternalIdentifier { get; set; }

        [XmlIgnore] public string ExternalModificationTag { get; set; }

        [XmlIgnore] public string ExternalUUID { get; set; }

        [XmlIgnore] public string C15Phone { get; set; }

        [XmlIgnore] public string C16Email { get; set; }

        [XmlIgnore] public string C17Address { get; set; }

        #endregion

        #region Contact Details Data

        /// <summary>
        /// One line per present part: the full name, organization, department, the first email and
        /// the first number. For the number, a '+' found past index 6 cuts the text to the
        /// characters before the one preceding the '+': "555 1234 +44" has '+' at 9, so
        /// Substring(0, 8) gives "555 1234". With '+' at index 0 to 6, or absent (-1), the number
        /// is shown whole.
        /// </summary>
        [XmlIgnore]
        public string ShortContactItemDescription
        {
            get
            {
                var sb = new StringBuilder();

                if (!string.IsNullOrEmpty(FullName)) sb.AppendLine(FullName + StringUtils.EmptyStringBlankSpace);
                if (!string.IsNullOrEmpty(Organization))
                    sb.AppendLine(Organization + StringUtils.EmptyStringBlankSpace);
                if (!string.IsNullOrEmpty(Department))
                    sb.AppendLine(Department + StringUtils.EmptyStringBlankSpace);
                if (ContactEmailAddresses.Count > 0)
                    sb.AppendLine(ContactEmailAddresses.ElementAt(0).Email);
                if (ContactNumbers.Count > 0 && ContactNumbers.ElementAt(0).Number != null)
                {
                    var indexOfPlusSign = ContactNumbers.ElementAt(0).Number.IndexOf('+');
                    if (indexOfPlusSign > 6)
                        sb.AppendLine(ContactNumbers.ElementAt(0).Number.Substring(0, indexOfPlusSign - 1));
                    else
                        sb.AppendLine(ContactNumbers.ElementAt(0).Number);
                }

                return sb.ToString();
            }
            // The stored value is not read back; the getter always rebuilds from the fields.
            set => _shortContactItemDescription = value;
        }

        [XmlIgnore] private string _shortContactItemDescription;

        [XmlIgnore]
        public BitmapImage ContactProfileBitmapImage
        {
            get
            {
                if (_contactProfileBitmapImage == null)
                {
                    LoadImageSourceAsync();
                    return new BitmapImage(DefaultAvatarUri);
                }

                return _contactProfileBitmapImage;
            }
            set
            {
                _contactProfileBitmapImage = value;
                OnPropertyChanged("ContactProfileBitmapImage");
            }
        }

        [XmlIgnore] public static readonly Uri DefaultAvatarUri = new Uri(
            "/IPhoneRecovery.ContactsModule;component/Resources/default-avatar.png", UriKind.Relative);

        [XmlIgnore] private BitmapImage _contactProfileBitmapImage;

        /// <summary>
        /// Does nothing when ContactProfileImages is null or empty, so the getter keeps returning
        /// the default avatar. Only the first URI is loaded.
        /// </summary>
        public void LoadImageSourceAsync()
        {
            if (ContactProfileImages != null && ContactProfileImages.Count > 0)
                try
                {
                    var worker = new System.ComponentModel.BackgroundWorker();

                    worker.DoWork += (s, e) =>
                    {
                        var uri = e.Argument as Uri;
                        var bmp = new BitmapImage();
                        bmp.BeginInit();
                        // OnLoad makes EndInit read the whole image at once, and Freeze makes the
                        // bitmap read-only so it can be handed from the worker thread to the UI
                        // thread.
                        bmp.CacheOption = BitmapCacheOption.OnLoad;
                        bmp.UriSource = uri;
                        bmp.EndInit();
                        bmp.Freeze();
                        e.Result = bmp;
                    };

                    worker.RunWorkerCompleted += (s, e) =>
                    {
                        // Only a successful, uncancelled load that produced a BitmapImage is
                        // assigned; on error the field stays null.
                        if (e.Error == null && !e.Cancelled && e.Result is BitmapImage bi)
                        {
                            var contactDispatcher = Dispatcher.CurrentDispatcher;
                            contactDispatcher.BeginInvoke(new ThreadStart(() =>
                            {
                                ContactProfileBitmapImage = bi;
                            }));
                        }

                        worker.Dispose();
                    };

                    // The URI travels to DoWork as e.Argument rather than being read from the list
                    // inside the worker.
                    worker.RunWorkerAsync(ContactProfileImages.First());
                }
                catch (Exception)
                {
                }
        }

        [XmlIgnore] public Uri ContactFullSizeProfileImage { get; set; }

        /// <summary>
        /// Joins Prefix, first, middle and last names and Suffix, each non-empty part followed by
        /// StringUtils.EmptyStringBlankSpace, so the result ends with that separator and is empty
        /// when every part is empty. The setter's value is not read back.
        /// </summary>
        [CustomExport(OrderIndex = 1)]
        public string FullName
        {
            get
            {
                var sb = new StringBuilder();

                if (!string.IsNullOrEmpty(Prefix)) sb.Append(Prefix + StringUtils.EmptyStringBlankSpace);
                if (!string.IsNullOrEmpty(FirstName)) sb.Append(FirstName + StringUtils.EmptyStringBlankSpace);
                if (!string.IsNullOrEmpty(MiddleName)) sb.Append(MiddleName + StringUtils.EmptyStringBlankSpace);
                if (!string.IsNullOrEmpty(LastName)) sb.Append(LastName + StringUtils.EmptyStringBlankSpace);
                if (!string.IsNullOrEmpty(Suffix)) sb.Append(Suffix + StringUtils.EmptyStringBlankSpace);

                return sb.ToString();
            }
            set => _fullName = value;
        }

        [XmlIgnore] private string _fullName;

        /// <summary>
        /// Same joining rule as FullName, over the three phonetic fields only.
        /// </summary>
        [XmlIgnore]
        public string FullNamePhonetic
        {
            get
            {
                var sb = new StringBuilder();

                if (!string.IsNullOrEmpty(FirstPhonetic)) sb.Append(FirstPhonetic + StringUtils.EmptyStringBlankSpace);
                if (!string.IsNullOrEmpty(MiddlePhonetic)) sb.Append(MiddlePhonetic + StringUtils.EmptyStringBlankSpace);
                if (!string.IsNullOrEmpty(LastPhonetic)) sb.Append(LastPhonetic + StringUtils.EmptyStringBlankSpace);

                return sb.ToString();
            }
            set => _fullNamePhonetic = value;
        }

        [XmlIgnore] private string _fullNamePhonetic;

        /// <summary>
        /// Each number goes through StringUtils.RemoveSpacesAndPhoneBracketZeros and is followed by
        /// a comma, so two numbers give "a,b," with a trailing comma, and an empty list gives an
        /// empty string.
        /// </summary>
        public string ContactNumbersCleaned()
        {
            var sb = new StringBuilder();

            foreach (var number in ContactNumbers)
            {
                sb.Append(StringUtils.RemoveSpacesAndPhoneBracketZeros(number.Number));
                sb.Append(",");
            }

            return sb.ToString();
        }

        /// <summary>
        /// The empty setter lets XmlSerializer include this computed value in output; a value read
        /// back from XML is dropped.
        /// </summary>
        [CustomExport(OrderIndex = 3)]
        public string FirstContactNumberText
        {
            get
            {
                if (ContactNumbers != null && ContactNumbers.Count > 0) return ContactNumbers.ElementAt(0).Number;

                return string.Empty;
            }
            set { }
        }

        /// <summary>
        /// One line per number, written as label, hyphen, number and two spaces, for example
        /// "Mobile-123  ". When either the formatted label or the number is empty the label becomes
        /// "Other", so an entry with no number still prints "Other-".
        /// </summary>
        [CustomExport(OrderIndex = 4)]
        public string ContactNumbersTextExport
        {
            get
            {
                var sb = new StringBuilder();

                foreach (var number in ContactNumbers)
                    if (!string.IsNullOrEmpty(number.LabelFormated()) && !string.IsNullOrEmpty(number.Number))
                        sb.AppendLine(number.LabelFormated() + '-' + number.Number + "  ");
                    else
                        sb.AppendLine("Other" + '-' + number.Number + "  ");

                return sb.ToString();
            }
            set { }
        }

        [XmlIgnore]
        public string ContactNumbersText
        {
            get
            {
                var sb = new StringBuilder();

                foreach (var number in ContactNumbers)
                    if (!string.IsNullOrEmpty(number.LabelFormated()) && !string.IsNullOrEmpty(number.Number))
                        sb.AppendLine(number.LabelFormated() + "    " + number.Number);
                    else
                        sb.AppendLine("Other" + "    " + number.Number);

                return sb.ToString();
            }
            set { }
        }

        [CustomExport(OrderIndex = 5)]
        public string FirstContactEmailAddressText
        {
            get
            {
                if (ContactEmailAddresses != null && ContactEmailAddresses.Count > 0)
                    return ContactEmailAddresses.ElementAt(0).Email;

                return string.Empty;
            }
            set { }
        }

        /// <summary>
        /// Unlike the number and home-page exports, this export uses the display layout: four
        /// spaces between label and address, one line per entry.
        /// </summary>
        [CustomExport(OrderIndex = 6)]
        public string ContactEmailAddressesText
        {
            get
            {
                var sb = new StringBuilder();

                foreach (var email in ContactEmailAddresses)
                    if (!string.IsNullOrEmpty(email.LabelFormated()) && !string.IsNullOrEmpty(email.Email))
                        sb.AppendLine(email.LabelFormated() + "    " + email.Email);
                    else
                        sb.AppendLine("Other" + "    " + email.Email);

                return sb.ToString();
            }
            set { }
        }

        [CustomExport(OrderIndex = 7)]
        public string FirstContactHomePageText
        {
            get
            {
                if (ContactHomePages != null && ContactHomePages.Count > 0)
                    return ContactHomePages.ElementAt(0).HomePageUrl;

                return string.Empty;
            }
            set { }
        }

        [XmlIgnore]
        public string ContactHomePagesText
        {
            get
            {
                var sb = new StringBuilder();

                foreach (var contactHomePage in ContactHomePages)
                    if (!string.IsNullOrEmpty(contactHomePage.LabelFormated()) &&
                        !string.IsNullOrEmpty(contactHomePage.HomePageUrl))
                        sb.AppendLine(contactHomePage.LabelFormated() + "    " + contactHomePage.HomePageUrl);
                    else
                        sb.AppendLine("Other" + "    " + contactHomePage.HomePageUrl);

                return sb.ToString();
            }
            set { }
        }

        [CustomExport(OrderIndex = 8)]
        public string ContactHomePagesTextExport
        {
            get
            {
                var sb = new StringBuilder();

                foreach (var contactHomePage in ContactHomePages)
                    if (!string.IsNullOrEmpty(contactHomePage.LabelFormated()) &&
                        !string.IsNullOrEmpty(contactHomePage.HomePageUrl))
                        sb.Append(contactHomePage.LabelFormated() + '-' + contactHomePage.HomePageUrl + "  ");
                    else
                        sb.Append("Other" + '-' + contactHomePage.HomePageUrl + "  ");

                return sb.ToString();
            }
            set { }
        }

        [XmlIgnore]
        public string ContactAddressesText
        {
            get
            {
                var sb = new StringBuilder();

                foreach (var contactAddress in ContactAddresses)
                {
                    sb.AppendLine("IM Name" + "    " + contactAddress.ImFullName);
                    sb.AppendLine("IM Type" + "    " + contactAddress.ImType);
                    sb.AppendLine("IM Username" + "    " + contactAddress.ImUsername);
                    sb.AppendLine("Street" + "    " + contactAddress.Street);
                    sb.AppendLine("City" + "    " + contactAddress.City);
                    sb.AppendLine("State/County" + "    " + contactAddress.StateOrCounty);
                    sb.AppendLine("Country" + "    " + contactAddress.Country);
                    sb.AppendLine("Postcode" + "    " + contactAddress.Postcode);
                }

                return sb.ToString();
            }
            set { }
        }

        [CustomExport(OrderIndex = 9)]
        public string ContactAddressesTextExport
        {
            get
            {
                var sb = new StringBuilder();

                foreach (var contactAddress in ContactAddresses)
                {
                    sb.Append("[IM Name" + "-" + contactAddress.ImFullName);
                    sb.Append("  IM Type" + "-" + contactAddress.ImType);
                    sb.Append("  IM Username" + "-" + contactAddress.ImUsername);
                    sb.Append("  Street" + "-" + contactAddress.Street);
                    sb.Append("  City" + "-" + contactAddress.City);
                    sb.Append("  State/County" + "-" + contactAddress.StateOrCounty);
                    sb.Append("  Country" + "-" + contactAddress.Country);
                    sb.Append("  Postcode" + "-" + contactAddress.Postcode + "]  ");
                }

                return sb.ToString();
            }
            set { }
        }

        #endregion

        #endregion

        #region Helper Methods

        /// <summary>
        /// Two contacts count as equal when their first names and their last names match by
        /// ordinal, case-sensitive comparison; two null names compare equal. The cast throws
        /// InvalidCastException for any other IRecoveryObject type.
        /// </summary>
        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var temp = (Contact) recoveryObject;

            if (string.CompareOrdinal(temp.FirstName, FirstName) != 0) return false;
            if (string.CompareOrdinal(temp.LastName, LastName) != 0) return false;

            return true;
        }

        #endregion

        #region Property Changed Notifications

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps the null check and the invoke on the same
            // instance even if a handler unsubscribes in between.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
