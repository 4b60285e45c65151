namespace IPhoneRecovery.Infrastructure.Views
{
    /// <summary>
    /// The pages of the export-to-device wizard, followed by the connection states shown between
    /// them.
    /// </summary>
    public enum ExportToDeviceGuiOperationState
    {
        FirstStep,
        SecondStep,
        ThirdStep,
        FourthStep,
        FifthStep,
        ConnectDeviceStep,
        TrustDeviceStep,
        SwNotInstalled,
        DeviceIsConnecting
    }
}
