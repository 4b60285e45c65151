namespace IPhoneRecovery.DeviceManagement.Views
{
    /// <summary>
    /// LastAction is "ContinueWithFamily" when the user chose to go on with the current licence.
    /// </summary>
    public interface IUpgradeLicenseView
    {
        string LastAction { get; set; }
    }
}
