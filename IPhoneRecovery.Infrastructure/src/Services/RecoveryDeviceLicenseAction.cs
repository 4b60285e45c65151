/*
 * Three choices for how a device's recovery is displayed: as trial, as full, or cancelled.
 */
namespace IPhoneRecovery.Infrastructure.Services
{
    public enum RecoveryDeviceLicenseAction
    {
        DisplayAsTrial,
        DisplayAsFull,
        CancelDisplay
    }
}
