namespace IPhoneRecovery.ApplicationSettings.Licence
{
    /// <summary>
    /// How much of the recovered data the modules show for the current device. Each module names
    /// the two states DeviceLicenseManagementService sets in its own way; those names are aliases.
    /// </summary>
    public enum DeviceDisplayMode
    {
        // Trial: the modules show only the first records.
        PromotingToUpdateLicense = 0,
        Limited = PromotingToUpdateLicense,
        Trial = PromotingToUpdateLicense,
        TRIAL = PromotingToUpdateLicense,
        Demo = PromotingToUpdateLicense,
        Minimized = PromotingToUpdateLicense,
        ScanPart = PromotingToUpdateLicense,
        TrialMode = PromotingToUpdateLicense,
        Trailer = PromotingToUpdateLicense,
        NonPremium = PromotingToUpdateLicense,

        // Full: the modules show everything.
        DisplayingRestoredContent = 1,
        Full = DisplayingRestoredContent,
        FULL = DisplayingRestoredContent,
        Licence = DisplayingRestoredContent,
        LicenseMode = DisplayingRestoredContent,
        Expanded = DisplayingRestoredContent,
        ScanAll = DisplayingRestoredContent,
        Production = DisplayingRestoredContent,
        IPhoneEmu = DisplayingRestoredContent,
        PremiumFull = DisplayingRestoredContent,

        WithBackupAndRestoreActionButton = 2,
        FirstTimeConnectedDevice = 3,
        Physical = 4,
        Registered = 5
    }
}
