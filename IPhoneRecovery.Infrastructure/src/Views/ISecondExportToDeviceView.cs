/*
 * Receives the connection token string that is shown at the bottom of the page.
 */
namespace IPhoneRecovery.Infrastructure.Views
{
    public interface ISecondExportToDeviceView
    {
        void SetBottomConnectionTokenTextBlock(string token);
    }
}
