using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.CallHistoryModule.CalendarsList
{
    /// <summary>
    /// List view that also shows the trial notice with its counts.
    /// </summary>
    public interface ICallHistoryListView : IListView
    {
        ICallHistoryListViewModel ViewModel { get; set; }

        /// <summary>
        /// Sets the text of the license informer
        /// </summary>
        void SetLicenseTextVariables( int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting);

        /// <summary>
        /// Sets the license Text
        /// </summary>
        void SetLicenseText(bool isDeletedOnly);

        /// <summary>
        /// Sets the visibility of the license Text
        /// </summary>
        void SetVisibilityLicenseText(bool isVisible);

        /// <summary>
        /// Gets the visibility
        /// </summary>
        bool IsLicenseTextVisible();

        void UncheckAll();
    }
}
