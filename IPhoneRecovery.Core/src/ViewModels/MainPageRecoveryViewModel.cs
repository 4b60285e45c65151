/*
 * Links a recovery main-page view to this model: the constructor stores the view and sets the
 * view's Model back to this instance, so each can reach the other.
 */
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;

namespace IPhoneRecovery.Core.ViewModels
{
    public class MainPageRecoveryViewModel : IMainPageRecoveryViewModel
    {
        #region Ctor

        public MainPageRecoveryViewModel(
                                    IMainPageRecoveryView view)
        {
            this.View = view;

            View.Model = this;
        }

        public IMainPageRecoveryView View
        {
            get;
            set;
        }

        #endregion
    }
}
