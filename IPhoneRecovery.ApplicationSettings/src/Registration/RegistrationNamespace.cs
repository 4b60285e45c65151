namespace IPhoneRecovery.ApplicationSettings.Registration
{
    /// <summary>
    /// CalendarsService imports this namespace; a namespace only exists with a type in it.
    /// </summary>
    public static class RegistrationNamespace
    {
    }
}
