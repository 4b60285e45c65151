using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;


namespace IPhoneRecovery.Core.ViewModels
{
    /// <summary>
    /// Represents the Model for <see cref="IExportControlView"/>.
    /// </summary>
    public class ExportControlViewModel : BaseNotifyPropertyChanged, IExportControlViewModel
    {
        #region Construction

        /// <summary>
        /// Create a new instance of <see cref="ExportControlViewModel"/>.
        /// </summary>
        /// <param name="view">The <see cref="IExportControlView"/> interface for the View that this will Model.</param>
        public ExportControlViewModel(IExportControlView view)
        {
            View = view;

            // View must be assigned first, since it is dereferenced here, so a null view throws.
            // This hands the view its model.
            View.Model = this;
        }

        #endregion

        #region Callbacks


        /// <summary>
        /// implementation of IsVisible
        /// </summary>
        private bool isVisible;

        #endregion

        #region Accessors

        /// <summary>
        /// Gets or sets the <see cref="IExportControlView"/>.
        /// </summary>
        public IExportControlView View { get; set; }


        /// <summary>
        /// Gets and sets the IsVisible property.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }

            set
            {
                isVisible = value;
                // Raised on every set, even when the value is unchanged. The string must match the
                // property name for bindings to refresh.
                OnPropertyChanged("IsVisible");
            }
        }

        #endregion

    }
}
