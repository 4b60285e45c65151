using System.Collections.ObjectModel;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Models.Contacts;

namespace IPhoneRecovery.ContactsModule.ContactsList
{
    /// <summary>
    ///     Contact List View Model interface.
    /// </summary>
    public interface IContactsListViewModel : IListViewModel {

        /// <summary>
        ///     'SelectedContact' value.
        /// </summary>
        Contact SelectedContact { get; set; }

        /// <summary>
        /// "Trial Message Text" value.
        /// </summary>
        string TrialMessageText { get; set; }

        /// <summary>
        /// "Trial Message Grid Visibility" value.
        /// </summary>
        bool TrialMessageGridVisibility { get; set; }

        /// <summary>
        /// "Contacts" collection.
        /// </summary>
        ObservableCollection<Contact> Contacts { get; set; }

        /// <summary>
        /// The view model keeps the view it drives; the view also points back through its ViewModel
        /// property.
        /// </summary>
        IContactsListView View { get; set; }

    }
}
