namespace IPhoneRecovery.Infrastructure.Services
{
    /// <summary>
    /// The recovery level a module belongs to.
    /// </summary>
    public enum RecoveryGroup
    {
        Fast,
        Full
    }
}
