/*
 * Links a view to a model that holds no other state: the constructor keeps the view in View and
 * assigns itself to the view's Model, so each side can reach the other.
 */
namespace IPhoneRecovery.Core.ViewModels
{
    using IPhoneRecovery.Infrastructure.Common;
    using IPhoneRecovery.Infrastructure.ViewModels;
    using IPhoneRecovery.Infrastructure.Views;

    /// <summary>
    /// This class is a view model for ILoadedDataPanelControlView.
    /// </summary>
    public class LoadedDataPanelControlViewModel : BaseNotifyPropertyChanged, ILoadedDataPanelControlViewModel
    {
        public LoadedDataPanelControlViewModel(ILoadedDataPanelControlView view)
        {
            this.View = view;
            this.View.Model = this;
        }

        public ILoadedDataPanelControlView View { get; set; }
    }
}
