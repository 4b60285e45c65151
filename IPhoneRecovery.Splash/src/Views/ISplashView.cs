/*
 * Contract for the splash window: its view model, visibility and activation state, and show, hide
 * and close operations.
 */
using IPhoneRecovery.Splash.ViewModels;

namespace IPhoneRecovery.Splash.Views
{
    public interface ISplashView
    {
        ISplashViewModel Model { get; set; }

        bool IsActive { get; }

        bool IsVisible { get; }

        void Close();

        void Hide();

        void Show();
    }
}
