/*
 * Holds the progress of a device analysis for its view: a percentage and a text for what remains.
 * Each setter raises a change notification, so bindings refresh. The constructor links the view
 * and this model to each other, so the view can be used once this model is built.
 */
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Core.ViewModels
{
    public class AnalysingDeviceControlViewModel : BaseNotifyPropertyChanged, IAnalysingDeviceControlViewModel
    {
        private double percentage;
        private string remains;

        public AnalysingDeviceControlViewModel(IAnalysingDeviceControlView view)
        {
            View = view;
            View.Model = this;
        }

        public IAnalysingDeviceControlView View { get; set; }

        public double Percentage
        {
            get
            {
                return percentage;
            }
            set
            {
                percentage = value;
                // There is no equality check, so setting the same value again still raises a
                // notification.
                OnPropertyChanged("Percentage");
            }
        }

        public string Remains
        {
            get
            {
                return remains;
            }
            set
            {
                remains = value;
                OnPropertyChanged("Remains");
            }
        }
    }
}
