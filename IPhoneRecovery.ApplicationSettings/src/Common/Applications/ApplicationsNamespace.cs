namespace IPhoneRecovery.ApplicationSettings.Common.Applications
{
    /// <summary>
    /// ConnectingDeviceTroubleshootingDialogWindow imports this namespace; a namespace only exists
    /// with a type in it.
    /// </summary>
    public static class ApplicationsNamespace
    {
    }
}
