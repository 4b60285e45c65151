/*
 * Declares a nullable bool ShowDialog and Hide over a model that supplies the report rows.
 */
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IScanReportDialogWindowView
    {
        IScanReportDialogWindowViewModel Model { get; set; }
        System.Nullable<bool> ShowDialog();
        void Hide();
    }
}
