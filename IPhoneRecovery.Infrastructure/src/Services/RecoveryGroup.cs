namespace IPhoneRecovery.Infrastructure.Services
{
    /// <summary>
    /// The recovery level a module belongs to. The names the modules and the region service use
    /// are aliases: every module runs in the full scan.
    /// </summary>
    public enum RecoveryGroup
    {
        Fast,
        Full,
        Applications = Full,
        PersonalInfo = Full,
        Backup = Full,
        PERSONAL = Full,
        OneButtonHeadline = Full,
        SMS_MMS = Full,
        Both = Full,
        SQLiteRecovery = Full,
        iPhone = Full
    }
}
