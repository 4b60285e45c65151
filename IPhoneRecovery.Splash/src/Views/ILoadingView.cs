/*
 * Contract for the loading window, exposing its view model as Model.
 */
using IPhoneRecovery.Splash.ViewModels;

namespace IPhoneRecovery.Splash.Views
{
    public interface ILoadingView
    {
        ILoadingViewModel Model { get; set; }
    }
}
