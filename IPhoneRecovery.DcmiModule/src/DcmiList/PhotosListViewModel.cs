/*
 * Holds the photo folders shown in the photos list and the one selected, and ties itself to its
 * view when built. Setting Filter pushes the value to each folder held at that moment and, while
 * the view shows the license text, switches that text. Replacing Folders or SelectedFolder raises
 * PropertyChanged.
 */
using System.Collections.ObjectModel;
using IPhoneRecovery.DcmiModule.Models;
using IPhoneRecovery.Infrastructure.Common;

namespace IPhoneRecovery.DcmiModule.DcmiList
{
    /// <summary>
    /// Backs the photos list: the photo folders and the selected one.
    /// </summary>
    public class PhotosListViewModel : BaseNotifyPropertyChanged, IPhotosListViewModel
    {
        private ObservableCollection<DcmiFolder> folders = new ObservableCollection<DcmiFolder>();
        private DcmiFolder selectedFolder;
        private string filter;

        public PhotosListViewModel(IPhotosListView view)
        {
            View = view;
            // The view gets its model here, so a null view throws at construction.
            View.Model = this;
        }

        /// <summary>
        /// Every folder narrows its own photos by the filter; the license text follows it as in
        /// the videos list.
        /// </summary>
        public string Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                // A collection set later through Folders does not get the current filter until
                // Filter is set again.
                foreach (DcmiFolder folder in folders)
                {
                    folder.Filter = filter;
                }
                if (View.IsLicenseTextVisible())
                {
                    // For example, "deleted+abc" gives true, while "all" or null gives false.
                    View.SetLicenseText(filter != null && filter.StartsWith("deleted"));
                }
            }
        }

        public bool IsToggleOn { get; set; }

        public IPhotosListView View { get; set; }

        public ObservableCollection<DcmiFolder> Folders
        {
            get { return folders; }
            set
            {
                folders = value;
                OnPropertyChanged("Folders");
            }
        }

        public DcmiFolder SelectedFolder
        {
            get { return selectedFolder; }
            set
            {
                selectedFolder = value;
                OnPropertyChanged("SelectedFolder");
            }
        }
    }
}
