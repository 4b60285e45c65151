/*
 * Pairs a start-page button view with this model: the constructor stores the view and sets itself
 * as that view's Model, and the class holds no other state.
 */
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Infrastructure.Common;

namespace IPhoneRecovery.Core.ViewModels
{
    public class StartPageButtonControlViewModel : IStartPageButtonControlViewModel
    {
        public StartPageButtonControlViewModel(IStartPageButtonControlView view)
        {
            View = view;
            View.Model = this;
        }

        public IStartPageButtonControlView View { get; set; }
    }
}
