/*
 * Offers ShowDialog with a nullable bool result and a plain Show, alongside Hide and its model.
 */
using System;
using IPhoneRecovery.Infrastructure.ViewModels;

namespace IPhoneRecovery.Infrastructure.Views
{
    public interface IExportingDialogWindowView
    {
        IExportingDialogWindowViewModel Model { get; set; }
        Nullable<bool> ShowDialog();
        void Show();
        void Hide();
    }
}
