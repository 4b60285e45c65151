/*
 * Messages list view adding license-text handling: displayed versus total deleted and existing
 * counts, text choice and visibility, plus unchecking every item.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.MessagesModule.MessagesList
{
    public interface IMessagesListView : IListView
    {
        IMessagesListViewModel Model { get; set; }

        void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting);

        void SetLicenseText(bool isDeletedOnly);

        void SetVisibilityLicenseText(bool isVisible);
        bool IsLicenseTextVisible();
        void UncheckAll();
    }
}
