/*
 * Holds one percentage value for a view and ties the two together: the constructor keeps the view
 * and makes itself the view's Model, and each Percentage assignment raises a change notification
 * so anything bound to it can update.
 */
namespace IPhoneRecovery.Core.ViewModels
{
    using IPhoneRecovery.Infrastructure.Common;
    using IPhoneRecovery.Infrastructure.ViewModels;
    using IPhoneRecovery.Infrastructure.Views;

    /// <summary>
    /// This class is a view model for IFourthExportToDeviceView.
    /// </summary>
    public class FourthExportToDeviceViewModel : BaseNotifyPropertyChanged, IFourthExportToDeviceViewModel
    {
        public FourthExportToDeviceViewModel(IFourthExportToDeviceView view)
        {
            this.View = view;
            this.View.Model = this;
        }

        public IFourthExportToDeviceView View { get; set; }

        private double percentage;
        public double Percentage
        {
            get
            {
                return this.percentage;
            }

            set
            {
                // Notifies even when the value is unchanged.
                this.percentage = value;
                this.OnPropertyChanged("Percentage");
            }
        }
    }
}
