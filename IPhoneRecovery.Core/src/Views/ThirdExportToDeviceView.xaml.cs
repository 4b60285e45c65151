/*
 * The third page of the export-to-device flow, where the user chooses what to send: only ticked
 * items, all data from the current tab, or all data. Three radio-button Checked handlers keep
 * exactly one of the public flags ExportOnlyTicked, ExportCurrentTab and ExportAllData true.
 * AnyDataSelected sets the radio buttons by scanning the messages, WhatsApp, notes, calendar,
 * contacts and call-history list view models for any ticked item. Back returns the parent export
 * window to its second page, and Send asks the export provider to start searching for a connected
 * device.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.CalendarsModule.CalendarsList;
using IPhoneRecovery.CallHistoryModule.CalendarsList;
using IPhoneRecovery.ContactsModule.ContactsList;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.MessagesModule.MessagesList;
using IPhoneRecovery.Models.Calendar;
using IPhoneRecovery.Models.CallHistory;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Models.Messages;
using IPhoneRecovery.Models.Notes;
using IPhoneRecovery.NotesModule.NotesList;
using IPhoneRecovery.WhatsAppModule.WhatsAppList;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// ThirdExportToDeviceView - Choose wich export data
    /// </summary>
    public partial class ThirdExportToDeviceView : UserControl, IThirdExportToDeviceView
    {
        /// <summary>
        /// This is the parent export window, used here to switch back to the second page.
        /// </summary>
        private IExportToDeviceMainWindow exportToDeviceMainWindow;
        private IChangeSkinManager changeSkinManager;

        /// <summary>
        /// Export Only selected(checked) data
        /// </summary>
        public bool ExportOnlyTicked { get; set; }

        /// <summary>
        /// Export data only from current tab
        /// </summary>
        public bool ExportCurrentTab { get; set; }

        /// <summary>
        /// Export all data
        /// </summary>
        public bool ExportAllData { get; set; }

        /// <summary>
        /// Skeliton of ThirdExportToDeviceView
        /// </summary>
        public ThirdExportToDeviceView(IChangeSkinManager changeSkinManager, IExportToDeviceMainWindow exportToDeviceMainWindow)
        {
            // The skin manager is stored before InitializeComponent because the Initialized
            // handler below uses it, and Initialized can be raised while the markup is being
            // loaded.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.exportToDeviceMainWindow = exportToDeviceMainWindow;
            // These defaults match the only-ticked choice until one of the Checked handlers
            // changes them.
            ExportOnlyTicked = true;
            ExportCurrentTab = false;
            ExportAllData = false;
            
            // The language dictionary is set before the three FindResource lookups that fill the
            // text blocks.
            LanguagesManager.SetLanguageDictionary(this.Resources);

            ThirdExportToDeviceViewMainTextPart1.Text = (string)FindResource("ThirdExportToDeviceViewMainTextPart1");
            ThirdExportToDeviceViewMainTextPart2.Text = (string)FindResource("ThirdExportToDeviceViewMainTextPart2");
            ThirdExportToDeviceViewMainTextPart3.Text = (string)FindResource("ThirdExportToDeviceViewMainTextPart3");
        }

        /// <summary>
        /// Any data is selected
        /// </summary>
        public void AnyDataSelected()
        {
            // Starts from the current-tab choice with only-ticked disabled. As soon as any ticked
            // item is found, only-ticked is enabled and selected and the method returns. If
            // nothing is ticked in any list, every loop completes and the current-tab choice
            // stays.
            SendOnlyTicketDataRb.IsEnabled = false;
            SendAllDataFromCurrentTabRb.IsChecked = true;
            var messagesListViewModel = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();
            foreach (var conversationContact in messagesListViewModel.ConversationContacts)
            {
                if (conversationContact.IsChecked)
                {
                    SendOnlyTicketDataRb.IsEnabled = true;
                    SendOnlyTicketDataRb.IsChecked = true;
                    return;
                }

                // A conversation whose own box is unticked still counts if any one of its messages
                // is ticked.
                foreach (var message in conversationContact.Messages)
                {
                    if (message.IsChecked)
                    {
                        SendOnlyTicketDataRb.IsEnabled = true;
                        SendOnlyTicketDataRb.IsChecked = true;
                        return;
                    }
                }
            }

            var whatsAppListViewModel = ServiceLocator.Current.GetInstance<IWhatsAppListViewModel>();
            foreach (var whatsAppContact in whatsAppListViewModel.ConversationContacts)
            {
                if (whatsAppContact.IsChecked)
                {
                    SendOnlyTicketDataRb.IsEnabled = true;
                    SendOnlyTicketDataRb.IsChecked = true;
                    return;
                }

                // WhatsApp conversations follow the same rule: either the contact or any one of
                // its messages being ticked is enough.
                foreach (var whatsAppMessage in whatsAppContact.WhatsAppMessages)
                {
                    if (whatsAppMessage.IsChecked)
                    {
                        SendOnlyTicketDataRb.IsEnabled = true;
                        SendOnlyTicketDataRb.IsChecked = true;
                        return;
                    }
                }
            }

            var notesListViewModel = ServiceLocator.Current.GetInstance<INotesListViewModel>();
            foreach (var note in notesListViewModel.Notes)
            {
                if (note.IsChecked)
                {
                    SendOnlyTicketDataRb.IsEnabled = true;
                    SendOnlyTicketDataRb.IsChecked = true;
                    return;
                }
            }

            // Notes, calendar items, contacts and call history are checked only at item level,
            // with no nested entries.
            var calendarsListViewModel = ServiceLocator.Current.GetInstance<ICalendarsListViewModel>();
            foreach (var calendarItem in calendarsListViewModel.CalendarItems)
            {
                if (calendarItem.IsChecked)
                {
                    SendOnlyTicketDataRb.IsEnabled = true;
                    SendOnlyTicketDataRb.IsChecked = true;
                    return;
                }
            }


            var contactsListViewModel = ServiceLocator.Current.GetInstance<IContactsListViewModel>();
            foreach (var contact in contactsListViewModel.Contacts)
            {
                if (contact.IsChecked)
                {
                    SendOnlyTicketDataRb.IsEnabled = true;
                    SendOnlyTicketDataRb.IsChecked = true;
                    return;
                }
            }

            var callHistoryListViewModel = ServiceLocator.Current.GetInstance<ICallHistoryListViewModel>();
            foreach (var callHistory in callHistoryListViewModel.CallHistory)
            {
                if (callHistory.IsChecked)
                {
                    SendOnlyTicketDataRb.IsEnabled = true;
                    SendOnlyTicketDataRb.IsChecked = true;
                    return;
                }
            }
        }

        private void BackPage_Click(object sender, RoutedEventArgs e)
        {
            // Going back only switches the parent window to the Second page, and the choices on
            // this page stay in its flags.
            this.exportToDeviceMainWindow.ShowPageAccordingToState(ExportToDeviceGuiOperationState.Second);
        }

        /// <summary>
        /// Send only starts the device search. The chosen scope is not passed here and stays in the
        /// public flags.
        /// </summary>
        private void Send_Click(object sender, RoutedEventArgs e)
        {
            var exportToConnectedDeviceProvider = ServiceLocator.Current.GetInstance<IExportToConnectedDeviceProvider>();
            exportToConnectedDeviceProvider.StartSearchingForConnectedDevice();

        }

        /// <summary>
        /// Each Checked handler assigns all three flags, so exactly one is true and it matches the
        /// radio button checked last.
        /// </summary>
        private void SendOnlyTickedData_Checked(object sender, RoutedEventArgs e)
        {
            this.ExportOnlyTicked = true;
            this.ExportCurrentTab = false;
            this.ExportAllData = false;
        }

        private void SendAllDataFromCurrentTab_Checked(object sender, RoutedEventArgs e)
        {
            this.ExportOnlyTicked = false;
            this.ExportCurrentTab = true;
            this.ExportAllData = false;
        }

        private void SendAllData_Checked(object sender, RoutedEventArgs e)
        {
            this.ExportOnlyTicked = false;
            this.ExportCurrentTab = false;
            this.ExportAllData = true;
        }

        /// <summary>
        /// Passes the named root control to the skin manager's AddSkinResource once it is
        /// initialized.
        /// </summary>
        private void ThirdExportToDeviceView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddSkinResource(ThirdExportToDeviceViewUserControl);
        }
    }
}
