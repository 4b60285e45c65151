namespace IPhoneRecovery.Models.Contacts
{
    /// <summary>
    /// One ABMultiValueEntry of a contact; each entry fills a single field.
    /// </summary>
    public class ContactAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string Postcode { get; set; }
        public string Country { get; set; }
        public string CountryShort { get; set; }
        public string StateOrCounty { get; set; }
        public string ImUsername { get; set; }
        public string ImType { get; set; }
        public string ImFullName { get; set; }
        public string ImProfileUrl { get; set; }
    }
}
