/*
 * Presents video folders to a bound list view through a filterable CollectionViewSource. The
 * constructor links the view in both directions and wraps the folder collection. Setting Filter
 * refreshes the view, which calls ApplyFilter for each folder to decide its visibility and to pass
 * the filter string down to accepted folders. After the refresh, the view's license text switches
 * between deleted-only and general wording.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DcmiModule.Models;
using IPhoneRecovery.Infrastructure.Common;
using Microsoft.Practices.Composite.Regions;
using IPhoneRecovery.DcmiModule.Services;
using IPhoneRecovery.DcmiModule.Properties;

namespace IPhoneRecovery.DcmiModule.DcmiList
{
    public class VideosListViewModel : BaseNotifyPropertyChanged, IVideosListViewModel
    {
        private ObservableCollection<DcmiFolder> folders;
        private DcmiFolder selectedFolder;
        private readonly IRegionManager regionManager;
        private readonly IDcmiService dcmiService;

        public string HeaderInfo { get; set; }

        /// <summary>
        /// View is set first, and View.Model points back here. OnFilterChanged calls into View, so
        /// View must be non-null. The filter handler is attached once and stays attached when
        /// Folders is replaced.
        /// </summary>
        public VideosListViewModel(IVideosListView view)
        {
            View = view;
            View.Model = this;

            folders = new ObservableCollection<DcmiFolder>();
            HeaderInfo = Resources.VideosTitle;

            this.CvsVideos = new CollectionViewSource();
            this.CvsVideos.Source = folders;

            this.CvsVideos.Filter +=new FilterEventHandler(ApplyFilter);
        }
        private string filter;
        /// <summary>
        /// Every assignment triggers a refresh, even one with an unchanged value; null or empty
        /// shows all folders.
        /// </summary>
        public string Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                OnFilterChanged();
            }
        }

        /// <summary>
        /// Refresh re-runs ApplyFilter for each folder. When no current item remains afterwards,
        /// the first visible folder becomes current. Filters starting with "deleted", such as
        /// "deleted+x", pick the deleted-only license wording, and any other filter picks the
        /// general wording. The wording is left unchanged while the license text is hidden.
        /// </summary>
        private void OnFilterChanged()
        {
            this.CvsVideos.View.Refresh();

            if (this.CvsVideos.View.CurrentItem == null)
            {
                this.CvsVideos.View.MoveCurrentToFirst();
            }
            //zu clear die licensing text we need to do this hack ;(
            if (View.IsLicenseTextVisible())
            {
                if (filter != null && filter.StartsWith("deleted"))
                {
                    View.SetLicenseText(true);
                }
                else
                {
                    View.SetLicenseText(false);
                }
            }

        }
        private bool isAllSelected = false;
        /// <summary>
        /// "all" and empty accept every folder, "all+..." accepts only folders with non-empty
        /// AllDcmis, and "deleted" or "deleted+..." accept only folders containing deleted items.
        /// Accepted folders receive the filter string; for "all+..." rejected folders receive it
        /// too. Example: with "deleted+x", a folder without deleted items is hidden and keeps its
        /// old Filter. Every source item must be a DcmiFolder.
        /// </summary>
        private void ApplyFilter(object sender, FilterEventArgs e)
        {
            DcmiFolder folder = e.Item as DcmiFolder;
            if (string.IsNullOrEmpty(Filter) || Filter.Length == 0)
            {
                folder.Filter = Filter;
                e.Accepted = true;
                return;
            }
            //all deleted in this folder
            if (Filter.Equals("deleted"))
            {

                if (folder.ContainsDeletedDcmis)
                {
                    e.Accepted = true;
                    folder.Filter = Filter;
                    return;
                }
                e.Accepted = false;
                return;

            }
            //all in this folder
            if (Filter.Equals("all"))
            {
                folder.Filter = Filter;
                e.Accepted = true;
                return;

            }
            //deleted+...
            if (Filter.StartsWith("deleted+"))
            {


                if (folder.ContainsDeletedDcmis)
                {
                    e.Accepted = true;
                    folder.Filter = Filter;
                    return;
                }
                e.Accepted = false;
                return;

            }
            //all+...
            if (Filter.StartsWith("all+"))
            {
                folder.Filter = Filter;


                if (folder.AllDcmis.IsEmpty)
                {
                    e.Accepted = false;
                    return;
                }
                e.Accepted = true;
                return;

            }

        }
        internal CollectionViewSource CvsVideos { get; set; }
        public ICollectionView AllVideos
        {
            get { return CvsVideos.View; }
        }
        public IVideosListView View { get; set; }
        /// <summary>
        /// Repoints CvsVideos at the new collection and raises AllVideos as well, so bindings
        /// re-read the view built over the new source.
        /// </summary>
        public ObservableCollection<DcmiFolder> Folders
        {
            get { return folders; }
            set
            {
                folders = value;
                this.CvsVideos.Source = folders;
                OnPropertyChanged("Folders");
                OnPropertyChanged("AllVideos");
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

        public bool IsAllSelected
        {
            get
            {
                return isAllSelected;
            }
            set
            {
                isAllSelected= value;
                OnPropertyChanged("IsAllSelected");
            }
        }
        private bool isToggleOn;
        public bool IsToggleOn
        {
            get
            {
                return isToggleOn;
            }
            set
            {
                isToggleOn = value;
                OnPropertyChanged("IsToggleOn");
            }
        }
    }
}
