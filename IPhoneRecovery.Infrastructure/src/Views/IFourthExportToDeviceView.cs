/*
 * Declares StartExport together with a settable BackgroundWorker and a model that holds a double
 * Percentage.
 */
using System.ComponentModel;
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IFourthExportToDeviceView
    {
        void StartExport();
        IFourthExportToDeviceViewModel Model { get; set; }
        BackgroundWorker ExportBackgroundWorker { get; set; }
    }
}
