namespace IPhoneRecovery.ApplicationSettings.Version
{
    /// <summary>
    /// ChooseIOSBackupControlView imports this namespace; a namespace only exists with a type in it.
    /// </summary>
    public static class VersionNamespace
    {
    }
}
