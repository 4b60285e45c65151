namespace IPhoneRecovery.ApplicationSettings.Licence
{
    /// <summary>
    /// Read from App.config "appBuildType"; Client when it is missing.
    /// </summary>
    public enum AppBuildType
    {
        Client,
        Personal,
        RecoveryForIOS,
        WithSync,
        WithoutSync,
        WithSyncAndNewVersion,
        WithoutSyncAndNewVersion,
        TrialRetail,
        TrialDiscounted,
        CERetail,
        CEDiscounted
    }
}
