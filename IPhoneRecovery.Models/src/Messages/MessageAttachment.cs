namespace IPhoneRecovery.Models.Messages
{
    /// <summary>
    /// The attachment of a message and where its file and preview lie in the backup.
    /// </summary>
    public class MessageAttachment
    {
        public string Filename { get; set; }

        /// <summary>
        /// The file type: the text after the last dot of Filename.
        /// </summary>
        public string Transfername { get; set; }

        public string Created { get; set; }

        public string BackupFilenamePath { get; set; }

        public string BackupThumbnailFilenamePath { get; set; }
    }
}
