namespace IPhoneRecovery.Models.SMS
{
    /// <summary>
    /// The call history export converter imports this namespace; a namespace only exists with a type in it.
    /// </summary>
    public static class SMSNamespace
    {
    }
}
