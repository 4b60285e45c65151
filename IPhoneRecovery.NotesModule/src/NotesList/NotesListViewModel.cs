/*
 * Holds the notes shown in the notes list and filters them through a CollectionViewSource. The
 * constructor links the view and the view model to each other and attaches ApplyFilter, so every
 * refresh runs each note through it. Setting Filter refreshes the view, keeps a current item and
 * switches the licence text between its deleted and all wording. Replacing Notes repoints the
 * source and announces both Notes and AllNotes. The remaining properties only store a value and
 * raise PropertyChanged.
 */
using System.Collections.ObjectModel;

using IPhoneRecovery.NotesModule.Properties;
using IPhoneRecovery.Models.Notes;
using System.Windows.Data;
using System;
using System.ComponentModel;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.NotesModule.NotesList {
    public class NotesListViewModel : BaseNotifyPropertyChanged, INotesListViewModel {
        private Note selectedNote;
        private ObservableCollection<Note> notes;
        private string trialMessageText;
        private bool trialMessageGridVisibility;
        private string filter;
        private bool isAllSelected;
        private bool isToggleOn;

        public string HeaderInfo { get; set; }

        public NotesListViewModel(INotesListView view) {
            View = view;
            // Hands this model to the view, so each side refers to the other.
            View.ViewModel = this;
            notes = new ObservableCollection<Note>();
            HeaderInfo = IPhoneRecovery.NotesModule.Properties.Resources.NotesTitle;

            CvsNotes = new CollectionViewSource();
            CvsNotes.Source = notes;
            // The handler stays attached to the CollectionViewSource itself, so it keeps filtering
            // after Notes replaces the source.
            CvsNotes.Filter += new FilterEventHandler(ApplyFilter);
        }

        /// <summary>
        /// Setting the filter refreshes the view right away; a null value counts as not deleted
        /// for the licence text.
        /// </summary>
        public string Filter {
            get { return filter; }
            set {
                filter = value;
                OnFilterChanged();
            }
        }

        private void OnFilterChanged() {
            CvsNotes.View.Refresh();
            // If the refresh leaves no current item, the first note that passed the filter becomes
            // current; when none passed, nothing does.
            if(CvsNotes.View.CurrentItem == null)
                CvsNotes.View.MoveCurrentToFirst();
            if(View.IsLicenseTextVisible()) {
                // StartsWith covers both "deleted" and "deleted+text", so a search inside deleted
                // notes keeps the deleted licence wording.
                if(filter != null && filter.StartsWith("deleted")) {
                    View.SetLicenseText(true);
                }
                else {
                    View.SetLicenseText(false);
                }
            }
        }

        /// <summary>
        /// Filter strings work as follows: null, empty and "all" accept every note, and "deleted"
        /// accepts only notes with Recovered set. "deleted+text" and "all+text" add a
        /// case-insensitive search of title, creation date and body. Any other string sets no
        /// result here.
        /// </summary>
        private void ApplyFilter(object sender, FilterEventArgs e) {
            Note noteItem = (Note) e.Item;
            if(string.IsNullOrEmpty(Filter) || Filter.Length == 0) {
                e.Accepted = true;
                return;
            }
            else if(Filter.Equals("deleted")) {
                if(noteItem.Recovered) {
                    e.Accepted = true;
                    return;
                }
                else {
                    e.Accepted = false;
                    return;
                }
            }
            else if(Filter.Equals("all")) {
                e.Accepted = true;
            }
            else if(Filter.StartsWith("deleted+")) {
                // The prefix sits at index 0, so for "deleted+shop" this takes "shop", everything
                // after the eight prefix characters.
                string searchText = Filter.Substring(Filter.IndexOf("deleted+") + 8);
                if(noteItem.Recovered) {
                    if(noteItem.Title.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                        noteItem.CreationDate.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                        noteItem.NoteBodyContent.Contains(searchText, StringComparison.OrdinalIgnoreCase)) {
                        e.Accepted = true;
                        return;
                    }
                    else {
                        e.Accepted = false;
                        return;
                    }
                }
                else {
                    e.Accepted = false;
                    return;
                }
            }
            else if(Filter.StartsWith("all+")) {
                // For "all+2015" the text after the four prefix characters, "2015", is searched in
                // every note, whether or not Recovered is set.
                string searchText = Filter.Substring(Filter.IndexOf("all+") + 4);
                if(noteItem.Title.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                    noteItem.CreationDate.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                    noteItem.NoteBodyContent.Contains(searchText, StringComparison.OrdinalIgnoreCase)) {
                    e.Accepted = true;
                    return;
                }
                else {
                    e.Accepted = false;
                }
            }
        }

        internal CollectionViewSource CvsNotes { get; set; }

        public System.ComponentModel.ICollectionView AllNotes {
            get { return CvsNotes.View; }
        }

        public INotesListView View { get; set; }

        /// <summary>
        /// AllNotes is the view of the current source, so it is announced too once the source
        /// changes.
        /// </summary>
        public ObservableCollection<Note> Notes {
            get { return notes; }
            set {
                notes = value;
                CvsNotes.Source = notes;
                OnPropertyChanged("Notes");
                OnPropertyChanged("AllNotes");
            }
        }

        public Note SelectedNote {
            get { return selectedNote; }
            set {
                selectedNote = value;
                OnPropertyChanged("SelectedNote");
            }
        }

        public string TrialMessageText {
            get { return trialMessageText; }
            set {
                trialMessageText = value;
                OnPropertyChanged("TrialMessageText");
            }
        }

        public bool TrialMessageGridVisibility {
            get { return trialMessageGridVisibility; }
            set {
                trialMessageGridVisibility = value;
                OnPropertyChanged("TrialMessageGridVisibility");
            }
        }

        public bool IsAllSelected {
            get { return isAllSelected; }
            set {
                isAllSelected = value;
                OnPropertyChanged("IsAllSelected");
            }
        }

        public bool IsToggleOn {
            get { return isToggleOn; }
            set {
                isToggleOn = value;
                OnPropertyChanged("IsToggleOn");
            }
        }
    }
}
