namespace IPhoneRecovery.Util.Alerts
{
    /// <summary>
    /// DeviceLicenseManagementService imports this namespace; a namespace only exists with a type
    /// in it.
    /// </summary>
    public static class AlertsNamespace
    {
    }
}
