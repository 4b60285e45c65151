/*
 * Marker interface for the retail activation code page; no members.
 */
namespace IPhoneRecovery.DeviceManagement.Views
{
    public interface IRetailActivationCodeView
    {
    }
}
