namespace IPhoneRecovery.ApplicationSettings.Forensic
{
    /// <summary>
    /// DashboardButtonView imports this namespace; a namespace only exists with a type in it.
    /// </summary>
    public static class ForensicNamespace
    {
    }
}
