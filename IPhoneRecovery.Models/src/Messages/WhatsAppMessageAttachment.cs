namespace IPhoneRecovery.Models.Messages
{
    /// <summary>
    /// A ZWAMEDIAITEM row: the Original* paths are as stored on the device, the others point at
    /// the files in the backup.
    /// </summary>
    public class WhatsAppMessageAttachment
    {
        public bool Recovered { get; set; }

        public long? ZFileSize { get; set; }

        public long ZMovieDuration { get; set; }

        public string ZMediaLocalPath { get; set; }

        public string OriginalZMediaLocalPath { get; set; }

        public string ZThumbnailLocalPath { get; set; }

        public string OriginalZThumbnailLocalPath { get; set; }
    }
}
