/*
 * Contract for the splash screen's view model, exposing only its view.
 */
using IPhoneRecovery.Splash.Views;

namespace IPhoneRecovery.Splash.ViewModels
{
    public interface ISplashViewModel
    {
        ISplashView View { get; }
    }
}
