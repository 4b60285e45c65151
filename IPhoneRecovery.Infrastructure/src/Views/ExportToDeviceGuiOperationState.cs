namespace IPhoneRecovery.Infrastructure.Views
{
    /// <summary>
    /// The pages of the export-to-device wizard, followed by the connection states shown between
    /// them. The names the senders use and the names the wizard window handles are aliases of one
    /// value each.
    /// </summary>
    public enum ExportToDeviceGuiOperationState
    {
        FirstStep,
        SecondStep,
        ThirdStep,
        // The provider sends FourthStep when the device is ready: the window's ThirdStep page runs the export.
        FourthStep = ThirdStep,
        FifthStep,
        ConnectDeviceStep,
        TrustDeviceStep,
        SwNotInstalled,
        DeviceIsConnecting,
        SecondStepBegin,
        SecondStepEnd,
        ExportDone,
        DeviceIsNotConnected = ConnectDeviceStep,
        TrustComputer = TrustDeviceStep,
        DeviceSwNotInstalled = SwNotInstalled,
        ExportCompleted = ExportDone,
        ExportingOptionsPhoneData = SecondStepEnd,
        // Back from the options page returns to the connection-token page.
        Second = SecondStepBegin,
        ExportMessagesAndNotesClickedOrRecoverClickedAndNoUnitySocketFileFound = SecondStepBegin,
        // Back from the trust page returns to the export options.
        HavePairedDeviceButWithDifferentPairingGuidId = SecondStepEnd
    }
}
