/*
 * Describes one media item with export-tagged metadata, check and recovery flags, a formatted
 * detail text and a match test by file name and on-disk size. DcmiContainer wraps a list of items
 * for XML serialization.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using IPhoneRecovery.DcmiModule.Annotations;
using IPhoneRecovery.DcmiModule.Properties;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Models.Export;
using System;


namespace IPhoneRecovery.DcmiModule.Models
{
    public class Dcmi : BaseNotifyPropertyChanged
    {
        /// <summary>
        /// Relative resource URIs for a loading animation and a not-found image, shared by all
        /// instances.
        /// </summary>
        public static readonly Uri LoadingDcmiUri = new Uri(@"/IPhoneRecovery.ContactsModule;component/Resources/Loading.gif", UriKind.Relative);
        public static readonly Uri ImageNotFoundUri = new Uri(@"/IPhoneRecovery.ContactsModule;component/Resources/ImageNotFound.png", UriKind.Relative);
 
        private bool isChecked;

        [XmlIgnore]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Derived from IsVisible; its setter discards the value, and neither property raises
        /// change notifications.
        /// </summary>
        [XmlIgnore]
        public bool IsNotVisible
        {
            get { return !IsVisible; }
            private set { }
        }

        [CustomExport]
        public string ZDirecotry { get; set; }
      
        [CustomExport]
        public string ZFilename { get; set; }
        [CustomExport]
        public string DcmiName { get; set; }
      
        [CustomExport]
        public string DcmiPath { get; set; }
       
        [CustomExport]
        public string DcmiThumbnailPath { get; set; }

        [CustomExport]
        public string Created { get; set; }
        [CustomExport]
        public string Modified { get; set; }

        [CustomExport]
        public string LengthFormated { get; set; }

        [CustomExport]
        public long Length { get; set; }

        [CustomExport]
        public string MetaDataInfo { get; set; }

        //info text, used in the image details
        [CustomExport]
        [NotNull]
        public string DcmiInfo
        {
            get
            {
                // Builds labeled lines for name, creation date, modified date and size, then adds
                // the metadata label and text only when MetaDataInfo is non-empty. A null field
                // leaves just its label and colon.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(Resources.DcmiName + ": " + DcmiName);
                sb.AppendLine(Resources.CreationDate + ": " + Created);
                sb.AppendLine(Resources.ModifiedDate + ": " + Modified);
                sb.AppendLine(Resources.DcmiSize + ": " + LengthFormated );
                if (!string.IsNullOrEmpty(MetaDataInfo))
                {
                    sb.AppendLine(Resources.DcmiMetaData + ": ");
                    sb.AppendLine(MetaDataInfo);
                }
             

                return sb.ToString();

            }
        }


        /// <summary>
        /// Raises IsChecked on every set, even when the value is unchanged.
        /// </summary>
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

        public bool Recovered { get; set; }
        /// <summary>
        /// Inverse of Recovered; its setter ignores the value.
        /// </summary>
        public bool NotRecovered { get { return !Recovered; } private set { } }

        /// <summary>
        /// Two entries match when ZFilename is equal, compared case-sensitively, and both files on
        /// disk have the same byte length. A file missing on disk only matches another missing one.
        /// </summary>
        public bool IsEquals(Dcmi dcmi)
        {
            // dcmi and its ZFilename must be non-null, and both DcmiPath values must be usable by
            // FileInfo. Example: two entries named IMG.JPG whose files are both missing match; if
            // the files are 10 and 12 bytes long, they differ.
            if (!dcmi.ZFilename.Equals(ZFilename))
                return false;
            FileInfo file = new FileInfo(DcmiPath), other = new FileInfo(dcmi.DcmiPath);
            if (file.Exists != other.Exists || (file.Exists && file.Length != other.Length))
            {
                return false;
            }
            return true;
        }



    }

    /// <summary>
    /// Serializes as a root element named Dcmi with one DcmiEntry element per item; XmlIgnore
    /// properties are left out.
    /// </summary>
    [XmlRoot("Dcmi")]
    public class DcmiContainer
    {
        [XmlElement("DcmiEntry")]
        public List<Dcmi> Items { get; set; }
    }


}
