/*
 * Declares the photo list view-model contract: a linked view, an observable collection of
 * DcmiFolder items and the selected folder.
 */
using System.Collections.ObjectModel;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.DcmiModule.Models;

namespace IPhoneRecovery.DcmiModule.DcmiList
{
    public interface IPhotosListViewModel:IListViewModel
    {
        IPhotosListView View { get; set; }
        ObservableCollection<DcmiFolder> Folders { get; set; }
        DcmiFolder SelectedFolder { get; set; }
    }
}
