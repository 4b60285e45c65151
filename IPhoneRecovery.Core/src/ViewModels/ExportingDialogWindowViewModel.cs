/*
 * View model for the exporting dialog: the constructor binds it to the given view as that view's
 * model, and it exposes an export percentage that other code sets to report progress.
 */
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;

namespace IPhoneRecovery.Core.ViewModels
{
    public class ExportingDialogWindowViewModel : BaseNotifyPropertyChanged, IExportingDialogWindowViewModel
    {

        public ExportingDialogWindowViewModel(IExportingDialogWindowView view)
        {
            View = view;
            View.Model = this;
        }

        private double percentage;
        public IExportingDialogWindowView View { get; set; }


        public double Percentage
        {
            get { return percentage; }
            set
            {
                // There is no equality check, so assigning the same value again still raises
                // PropertyChanged for Percentage.
                percentage = value;
                OnPropertyChanged("Percentage");

            }
        }
    }
}
