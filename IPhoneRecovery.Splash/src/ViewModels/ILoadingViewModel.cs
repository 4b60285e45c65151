/*
 * Contract for the loading window's state: progress value, indeterminate flag, and main and detail
 * status texts.
 */
using IPhoneRecovery.Splash.Views;

namespace IPhoneRecovery.Splash.ViewModels
{
    public interface ILoadingViewModel
    {
        ILoadingView View { get; }

        bool IsIndeterminate { get; set; }

        double Percentage { get; set; }

        string Status { get; set; }

        string MainStatus { get; set; }
    }
}
