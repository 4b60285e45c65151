/*
 * The view model keeps the top main panel view in View and, on construction, sets itself as that
 * view's Model, so each refers to the other.
 */
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Core.ViewModels
{
    public class TopMainPanelControlViewModel : BaseNotifyPropertyChanged, ITopMainPanelControlViewModel
    {
        public ITopMainPanelControlView View { get; set; }

        public TopMainPanelControlViewModel(ITopMainPanelControlView view)
        {
            View = view;
            View.Model = this;
        }
    }
}
