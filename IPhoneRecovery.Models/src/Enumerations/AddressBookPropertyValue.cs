namespace IPhoneRecovery.Models.Enumerations
{
    /// <summary>
    /// Values of ABMultiValue.property in the iOS address book.
    /// </summary>
    public enum AddressBookPropertyValue
    {
        Phones = 3,
        Emails = 4,
        Urls = 22
    }
}
