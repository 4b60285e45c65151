/*
 * Declares the photo and video button view-model contracts, each exposing the button view it
 * drives.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.DcmiModule.DcmiButton
{
    public interface IPhotosButtonViewModel
    {
        IPhotosButtonView View { get; set; }

    }

    public interface IVideosButtonViewModel
    {
        IVideosButtonView View { get; set; }

    }
}
