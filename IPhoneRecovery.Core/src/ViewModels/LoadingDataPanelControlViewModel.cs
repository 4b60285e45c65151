using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Core.ViewModels
{
    /// <summary>
    /// Represents the Model for <see cref="ILoadingDataPanelControlView"/>.
    /// </summary>
    public class LoadingDataPanelControlViewModel : BaseNotifyPropertyChanged, ILoadingDataPanelControlViewModel
    {
        #region Construction

        /// <summary>
        /// Create a new instance of <see cref="LoadingDataPanelControlViewModel"/>.
        /// </summary>
        /// <param name="view">The <see cref="ILoadingDataPanelControlView"/> interface for the View that this will Model.</param>
        public LoadingDataPanelControlViewModel(ILoadingDataPanelControlView view)
        {
            View = view;

            // This must come after View is assigned, because it dereferences View, so a null view
            // throws here. It registers this instance as the view's model, which becomes the
            // DataContext that the view's bindings read.
            View.Model = this;
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// implementation of Percentage
        /// </summary>
        private double percentage;

        /// <summary>
        /// implementation of Remains
        /// </summary>
        private string remains;

        #endregion

        #region Accessors

        /// <summary>
        /// Gets or sets the <see cref="ILoadingDataPanelControlView"/>.
        /// </summary>
        public ILoadingDataPanelControlView View { get; set; }

        /// <summary>
        /// Gets and sets the Percentage property.
        /// </summary>
        public double Percentage
        {
            get
            {
                return percentage;
            }

            set
            {
                percentage = value;
                // The name passed must match the property exactly, or bound controls miss the
                // update. The event is raised for every assignment, even an unchanged value, and
                // no range is enforced.
                OnPropertyChanged("Percentage");
            }
        }

        /// <summary>
        /// Gets and sets the Remains property.
        /// </summary>
        public string Remains
        {
            get
            {
                return remains;
            }
            set
            {
                remains = value;
                // Null and empty strings are stored and announced like any other value.
                OnPropertyChanged("Remains");
            }
        }

        #endregion
    }
}
