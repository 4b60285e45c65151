/*
 * Calendar list view contract that adds license-text control and bulk unchecking to IListView, and
 * is linked both ways with its view model.
 */
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;

namespace IPhoneRecovery.CalendarsModule.CalendarsList
{
    public interface ICalendarsListView : IListView
    {
        ICalendarsListViewModel Model { get; set; }


        /// <summary>
        /// Counts come as displayed/total pairs, with deleted items first and existing items
        /// second.
        /// </summary>
        void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting);

        void SetLicenseText(bool isDeletedOnly);

        void SetVisibilityLicenseText(bool isVisible);

        bool IsLicenseTextVisible();

        void UncheckAll();
    }
}
