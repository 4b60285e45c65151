namespace IPhoneRecovery.ApplicationSettings.Events
{
    /// <summary>
    /// InternetHistoryListView imports this namespace; a namespace only exists with a type in it.
    /// </summary>
    public static class EventsNamespace
    {
    }
}
