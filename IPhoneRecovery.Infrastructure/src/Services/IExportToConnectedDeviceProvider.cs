using IPhoneRecovery.Models;
using IPhoneRecovery.Models.ITunesBackups;

namespace IPhoneRecovery.Infrastructure.Services
{
    /// <summary>
    /// The connection side of export to a second device, kept apart from the recovery-side
    /// provider.
    /// </summary>
    public interface IExportToConnectedDeviceProvider
    {
        void StartSearchingForConnectedDevice();
        void StopSearchingForConnectedDevice();
        bool IsSearchingForConnectedDeviceBackgroundWorkerBusy();
        string GetVersionAppleMobileDeviceSupport();
        string GetVersionAppleApplicationSupport();
        DeviceOperationResult TryConnectToDevice();
        string latestDisplayedScreen { get; set; }
        /// <summary>
        /// Lets a running export stop sending progress updates to the UI.
        /// </summary>
        bool StopReportingProgress { get; set; }
        /// <summary>
        /// The phone found by the search, the one the export is copied to.
        /// </summary>
        IDeviceInfo TargetDeviceInfo { get; set; }
    }
}
