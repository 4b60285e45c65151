namespace IPhoneRecovery.Models.Recovery
{
    /// <summary>
    /// The notes service imports this namespace; a namespace only exists with a type in it.
    /// </summary>
    public static class RecoveryNamespace
    {
    }
}
