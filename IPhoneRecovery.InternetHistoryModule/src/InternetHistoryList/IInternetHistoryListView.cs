/*
 * Declares the list view contract. Beyond IListView, it exposes the view's model, stores the four
 * item counts that SetLicenseText formats, shows or hides the license notice, and clears every
 * row's check box.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.InternetHistoryModule.InternetHistoryList
{
    public interface IInternetHistoryListView : IListView
    {
        IInternetHistoryListViewModel Model { get; set; }
        void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting,
                                            int totalExisting);
        void SetLicenseText(bool isDeletedOnly);
        void SetVisibilityLicenseText(bool isVisible);
        bool IsLicenseTextVisible();
        void UncheckAll();
    }
}
