namespace IPhoneRecovery.Util.Sqlite
{
    /// <summary>
    /// The call history carvers import this namespace; a namespace only exists with a type in it.
    /// </summary>
    public static class SqliteNamespace
    {
    }
}
