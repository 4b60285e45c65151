/*
 * Defines what the contacts list view offers its view model: a back reference, license text filled
 * with displayed and total counts, visibility control, and unchecking all entries.
 */
namespace IPhoneRecovery.ContactsModule.ContactsList
{
    using IPhoneRecovery.ApplicationSettings.Common;

    /// <summary>
    /// Interface for ContactsListView.
    /// </summary>
    public interface IContactsListView : IListView
    {
        IContactsListViewModel ViewModel { get; set; }

        void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting);

        void SetLicenseText(bool isDeletedOnly);

        void SetVisibilityLicenseText(bool isVisible);

        bool IsLicenseTextVisible();

        void UncheckAll();

    }
}
