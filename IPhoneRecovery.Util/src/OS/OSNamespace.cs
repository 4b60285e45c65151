namespace IPhoneRecovery.Util.OS
{
    /// <summary>
    /// A contacts carver base imports this namespace; a namespace only exists with a type in it.
    /// </summary>
    public static class OSNamespace
    {
    }
}
