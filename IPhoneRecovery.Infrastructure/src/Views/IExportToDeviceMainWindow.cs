/*
 * Switches wizard pages by ExportToDeviceGuiOperationState, where several names alias one page,
 * and carries the API user and the connection token.
 */
using System;
using IPhoneRecovery.Infrastructure.ExportServer;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IExportToDeviceMainWindow
    {
        Nullable<bool> ShowDialog();
        void Hide();
        void ShowPageAccordingToState(ExportToDeviceGuiOperationState operationState);
        ApiUserInfo apiUserInfo { get; set; }
        ConnectionTokenDTO connectionTokenDTO { get; set; }
    }
}
