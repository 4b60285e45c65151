/*
 * View-model for the photos button: it stores the view it is given and sets itself as that view's
 * Model, linking the two both ways.
 */
namespace IPhoneRecovery.DcmiModule.DcmiButton
{
        public class PhotosButtonViewModel : IPhotosButtonViewModel
        {
                public PhotosButtonViewModel(IPhotosButtonView view)
                {
                        View = view;
                        View.Model = this;
                }

                public IPhotosButtonView View { get; set; }
        }
}
