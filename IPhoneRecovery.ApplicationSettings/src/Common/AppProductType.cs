namespace IPhoneRecovery.ApplicationSettings.Common
{
    /// <summary>
    /// Read from App.config "appProductType"; SmartPhoneRecoveryPro when it is missing.
    /// </summary>
    public enum AppProductType
    {
        SmartPhoneRecoveryPro,
        Standard,
        FamilyEdition,
        Enterprise,
        MobileTrans
    }
}
