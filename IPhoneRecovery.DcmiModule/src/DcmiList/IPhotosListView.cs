/*
 * Declares the photo list view contract, linked to its view model, which sets the license text
 * counts, wording and visibility and unchecks all items.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.DcmiModule.DcmiList
{
    public interface IPhotosListView : IListView
    {
        IPhotosListViewModel Model { get; set; }
        void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting);
        void SetLicenseText(bool isDeletedOnly);
        void SetVisibilityLicenseText(bool isVisible);
        bool IsLicenseTextVisible();
        void UncheckAll();
    }

}
