/*
 * Holds the export dialog's visibility flag, a Location string, the list of available ExportType
 * values and the selected ExportType, each of them settable.
 */
using System.Collections.Generic;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Infrastructure.ViewModels
{
    public interface IExportDialogWindowViewModel
    {
        IExportDialogWindow View { get; }
        bool IsVisible { get; set; }
        string Location { get; set; }
        List<ExportType> ExportTypes { get; set; }
        ExportType SelectedExportType { get; set; }
    }
}
