namespace IPhoneRecovery.Util.Exceptions
{
    /// <summary>
    /// CallHistorySQLiteRecovery imports this namespace; a namespace only exists with a type in it.
    /// </summary>
    public static class ExceptionsNamespace
    {
    }
}
