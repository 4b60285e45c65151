/*
 * Calendar list view model contract holding the appointments, the selected appointment, trial
 * message state and a settable view link.
 */
using System.Collections.ObjectModel;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Models.Calendar;

namespace IPhoneRecovery.CalendarsModule.CalendarsList
{
    public interface ICalendarsListViewModel : IListViewModel
    {
        string TrialMessageText { get; set; }

        bool TrialMessageGridVisibility { get; set; }
        
        ICalendarsListView View { get; set; }

        /// <summary>
        /// An ObservableCollection lets bound lists see added and removed items, and the setter
        /// allows the whole collection to be replaced.
        /// </summary>
        ObservableCollection<Appointment> CalendarItems { get; set; }

        Appointment SelectedCalendarItem { get; set; }
    }
}
