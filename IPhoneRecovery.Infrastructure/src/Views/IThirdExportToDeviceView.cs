/*
 * Three settable flags for what to export: the ticked items, the current tab or all data.
 */
namespace IPhoneRecovery.Infrastructure.Views
{ 
    public interface IThirdExportToDeviceView
    {
        bool ExportOnlyTicked { get; set; }
        bool ExportCurrentTab { get; set; }
        bool ExportAllData { get; set; }
    }
}
