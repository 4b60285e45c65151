/*
 * Contract for the notes list view. It links back to its view model, shows licence text built from
 * the displayed and total counts of deleted and existing notes, and can clear every check.
 */
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.NotesModule.NotesList
{
    public interface INotesListView : IListView {
        INotesListViewModel ViewModel { get; set; }
        void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting);
        void SetLicenseText(bool isDeletedOnly);
        void SetVisibilityLicenseText(bool isVisible);
        bool IsLicenseTextVisible();
        void UncheckAll();
    }
}
