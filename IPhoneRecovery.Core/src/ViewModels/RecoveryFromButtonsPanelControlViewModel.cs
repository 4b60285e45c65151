/*
 * Links a view with its view model: the constructor keeps the injected view and sets the view's
 * Model back to this instance, so each one refers to the other.
 */
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Core.ViewModels
{
    public class RecoveryFromButtonsPanelControlViewModel : IRecoveryFromButtonsPanelControlViewModel
    {
        public RecoveryFromButtonsPanelControlViewModel(IRecoveryFromButtonsPanelControlView view)
        {
            View = view;
            View.Model = this;
        }

        public IRecoveryFromButtonsPanelControlView View
        {
            get;
            set;
        }
    }
}
