/*
 * Declares the photo and video button view contracts, each holding its view model; only the photo
 * view adds ActivateView.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.DcmiModule.DcmiButton
{
    public interface IPhotosButtonView : IButtonView
    {
        IPhotosButtonViewModel Model { get; set; }

        void ActivateView();
    }

    public interface IVideosButtonView : IButtonView
    {
        IVideosButtonViewModel Model { get; set; }
    }
}
