/*
 * Contract for the notes list view model: the view it drives, the trial message text and its
 * visibility, the selected note and the observable notes collection.
 */
using System.Collections.ObjectModel;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Models.Notes;

namespace IPhoneRecovery.NotesModule.NotesList
{
    public interface INotesListViewModel : IListViewModel {
        INotesListView View { get; }
        string TrialMessageText { get; set; }
        bool TrialMessageGridVisibility { get; set; }
        Note SelectedNote { get;set; }
        ObservableCollection<Note> Notes { get; set; }
    }
}
