/*
 * Alongside its model and a nullable bool ShowDialog, carries a BackgroundWorker for the export
 * and a WPF Dispatcher, both of them settable by callers.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IExportDialogWindow
    {
        IExportDialogWindowViewModel Model { get; set; }
        Nullable<bool> ShowDialog();
        void Hide();
        BackgroundWorker ExportBackgroundWorker { get; set; }
        Dispatcher CurrentDispatcher { get; set; }
    }
}
