namespace IPhoneRecovery.Models.Messages
{
    /// <summary>
    /// A row of the handle table: the phone number or e-mail address (Id) of a chat partner.
    /// </summary>
    public class MessageHandle : IRecoveryObject
    {
        public long RowId { get; set; }

        public bool Recovered { get; set; }

        public string Id { get; set; }

        public string Country { get; set; }

        public string Service { get; set; }

        public bool IsEqual(IRecoveryObject recoveryObject)
        {
            var handle = (MessageHandle)recoveryObject;

            return string.CompareOrdinal(handle.Id, Id) == 0 &&
                   string.CompareOrdinal(handle.Country, Country) == 0 &&
                   string.CompareOrdinal(handle.Service, Service) == 0;
        }
    }
}
