using IPhoneRecovery.Models;

namespace IPhoneRecovery.ApplicationSettings.Common
{
    /// <summary>
    /// The shared state of the main window: the selected module button and the list it shows.
    /// </summary>
    public interface IApplicationCore
    {
        IBaseButton SelectedButton { get; set; }

        IListViewModel ActivatedListViewModel { get; set; }

        IListView ActivatedListView { get; set; }

        void KillITunessProcess();

        void StopITunesProcessWatcher();
    }
}
