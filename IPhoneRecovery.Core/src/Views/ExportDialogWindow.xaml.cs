/*
 * Lets the user choose an export format, a target folder and one of three scopes: ticked items
 * only, all data of the current tab, or all data. The export then runs on a BackgroundWorker while
 * a separate progress window is shown. The radio-button handlers keep three mode flags in step.
 * The Export click copies the format and folder from the view model and starts the worker. The
 * worker creates a timestamped subfolder, asks list views to export themselves and publishes an
 * event for photos and videos, and its completion shows either the error or a rating dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FolderSelect;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.CalendarsModule.CalendarsList;
using IPhoneRecovery.CallHistoryModule.CalendarsList;
using IPhoneRecovery.ContactsModule.ContactsList;
using IPhoneRecovery.DcmiModule.DcmiList;
using IPhoneRecovery.InternetHistoryModule.InternetHistoryList;
using IPhoneRecovery.Infrastructure;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Utils;
using IPhoneRecovery.Infrastructure.ViewModels;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.MessagesModule.MessagesList;
using IPhoneRecovery.NotesModule.NotesList;
using IPhoneRecovery.WhatsAppModule.WhatsAppList;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using MixModes.Synergy.VisualFramework.Windows;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    ///     Interaction logic for ExportDialogWindow.xaml
    /// </summary>
    public partial class ExportDialogWindow : DialogCustomWindow, IExportDialogWindow
    {
        private IApplicationCore applicationCore;
        private ICalendarsListView calendarsListView;
        private IChangeSkinManager changeSkinManager;
        private IRegionManager regionManager;
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Exactly one of these three flags is true at a time, because each Checked handler sets
        /// one and clears the other two. Ticked-only is the mode until a handler runs, and
        /// Export_DoWork tests them in the order all data, current tab, ticked.
        /// </summary>
        private bool exportOnlyTicked = true;
        private bool exportCurrentTab;
        private bool exportAllData;
        /// <summary>
        /// Both are copied from the view model on the UI thread in ExportButton_Click, so the
        /// worker never reads Model. Export_DoWork then extends exportFolder in place to the full
        /// subfolder path.
        /// </summary>
        private ExportType selectedExportType;
        private string exportFolder;
        private IExportingDialogWindowViewModel exportingDialogWindowViewModel;
        public List<IListView> exportListViews = new List<IListView>();

        public ExportDialogWindow(IChangeSkinManager changeSkinManager, IExportingDialogWindowViewModel exportingDialogWindowViewModel,
            ICalendarsListView calendarsListView,
            ICallHistoryListView callHistoryListView,
            IContactsListView contactsListView,
            IInternetHistoryListView internetHistoryListView,
            IMessagesListView messagesListView,
            INotesListView notesListView,
            IWhatsAppListView whatsAppListView,
            IRegionManager regionManager, IEventAggregator eventAggregator, IApplicationCore applicationCore)
        {
            // This field is assigned before InitializeComponent so it is already set if
            // UserControl_Initialized is raised while the XAML loads.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.exportingDialogWindowViewModel = exportingDialogWindowViewModel;
            this.calendarsListView = calendarsListView;
            this.regionManager = regionManager;
            this.eventAggregator = eventAggregator;
            this.applicationCore = applicationCore;
            // The order of these adds is the order in which the all-data and ticked modes export
            // the lists and advance the progress bar.
            exportListViews.Add(calendarsListView);
            exportListViews.Add(callHistoryListView);
            exportListViews.Add(contactsListView);
            exportListViews.Add(internetHistoryListView);
            exportListViews.Add(messagesListView);
            exportListViews.Add(notesListView);
            exportListViews.Add(whatsAppListView);
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        public IExportDialogWindowViewModel Model
        {
            get
            {
                // Yields null when DataContext is unset or of another type, so ExportButton_Click
                // and BrowseButton_Click rely on it having been set.
                return DataContext as IExportDialogWindowViewModel;
            }

            set
            {
                DataContext = value;
            }
        }

        public BackgroundWorker ExportBackgroundWorker { get; set; }

        public Dispatcher CurrentDispatcher { get; set; }

        private void ExportOnlyTickedData_Checked(object sender, RoutedEventArgs e)
        {
            exportOnlyTicked = true;
            exportCurrentTab = false;
            exportAllData = false;
        }

        private void ExportAllDataFromCurrentTab_Checked(object sender, RoutedEventArgs e)
        {
            exportOnlyTicked = false;
            exportCurrentTab = true;
            exportAllData = false;
        }

        private void ExportAllData_Checked(object sender, RoutedEventArgs e)
        {
            exportOnlyTicked = false;
            exportCurrentTab = false;
            exportAllData = true;
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is hidden rather than closed, so this instance and its settings stay
            // alive while the progress window is shown.
            Hide();
            exportingDialogWindowViewModel.View.Show();
            // These are read here on the UI thread because Model goes through DataContext, a
            // dependency property that the worker thread may not access.
            selectedExportType = Model.SelectedExportType;
            exportFolder = Model.Location;
            CurrentDispatcher = Dispatcher;
            // A new worker is made for every export and kept in the public property so the
            // progress window can call CancelAsync on it. That call would throw if
            // WorkerSupportsCancellation were false.
            ExportBackgroundWorker = new BackgroundWorker();
            ExportBackgroundWorker.WorkerSupportsCancellation = true;
            ExportBackgroundWorker.WorkerReportsProgress = true;
            ExportBackgroundWorker.DoWork += Export_DoWork;
            ExportBackgroundWorker.RunWorkerCompleted += Export_DoComplete;
            ExportBackgroundWorker.ProgressChanged += Export_ProgressChanged;
            ExportBackgroundWorker.RunWorkerAsync();
        }

        private void Export_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The worker was started from the UI thread, so this handler already runs there and
            // Invoke executes the delegate at once. Only the percentage is used; the status text
            // reported with it is ignored.
            CurrentDispatcher.Invoke(
                (Action)
                (() =>
                    {
                        exportingDialogWindowViewModel.Percentage = e.ProgressPercentage;
                    }));
        }
        /// <summary>
        /// Runs on the UI thread after every export. When Export_DoWork threw, the error is shown
        /// instead of the rating dialog. The rating dialog is modal.
        /// </summary>
        private void Export_DoComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            exportingDialogWindowViewModel.View.Hide();
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                return;
            }
            if (e.Cancelled)
                return;
            var rateExportExperienceWindow = ServiceLocator.Current.GetInstance<IRateExportExperienceWindow>();
            rateExportExperienceWindow.SetHighRatingLayout();
            rateExportExperienceWindow.ShowDialog();
        }

        private void Export_DoWork(object sender, DoWorkEventArgs e)
        {
            var senderWorker = (BackgroundWorker)sender;
            try
            {
                // This is the integer step per list: 100.0 / 7 truncates to 14, so a full run
                // reports 0, 14, 28, 42, 56, 70, 84 before each list and a final 100. Skipped
                // lists report nothing and add no step.
                var tickForOneListView = (int)(100.0 / exportListViews.Count);
                var progress = 0;
                var regionsService = ServiceLocator.Current.GetInstance<IRegionsService>();
                var deviceName = regionsService.DeviceInfo.DisplayName;
                var dateNow = DateTime.Now;
                // The name is the device display name plus local time as dd-MM-yyyy HH:mm:ss.
                // Every colon, including any in the device name, becomes a dot because Windows
                // forbids ':' in folder names, so the time part ends up as HH.mm.ss.
                var exportSubFolder = deviceName + " " + dateNow.ToString("dd-MM-yyyy HH:mm:ss");
                exportSubFolder = exportSubFolder.Replace(':', '.');
                // exportFolder becomes Location\SmartphoneRecovery PRO\<subfolder>. A null
                // Location makes Path.Combine throw, which ends the worker with that error.
                exportFolder = Path.Combine(exportFolder, Path.Combine("SmartphoneRecovery PRO", exportSubFolder));
                // CreateDirectory makes every missing parent and returns the directory without
                // error when it already exists.
                var directoryExport = Directory.CreateDirectory(exportFolder);
                if (directoryExport.Exists)
                {
                    if (exportAllData)
                    {
                        foreach (var listView in exportListViews)
                        {
                            // The exporting window's Stop button cancels the rest of the export.
                            if (senderWorker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }
                            // With Excel as the format and no Excel installed, the list is skipped
                            // entirely: no progress is reported and nothing is exported for it.
                            if (!selectedExportType.Equals(ExportType.Excel) ||
                                InstalledApplicationUtils.IsExcelInstalled())
                            {
                                // Progress is reported before the export, so the value shows the
                                // share of lists already finished.
                                senderWorker.ReportProgress(progress,
                                    (string)FindResource("CommonExportingData"));
                                progress += tickForOneListView;
                                // OpenExcel is false so no workbook is opened per list. The worker
                                // is passed by reference to the list's Export.
                                listView.Export(new ExportTabEvent
                                {
                                    ExportType = selectedExportType,
                                    TabItemType = listView.GetType(),
                                    ExportDirectoryFullName = exportFolder,
                                    OpenExcel = false,
                                    OnlyTicked = false
                                }, ref senderWorker);
                            }
                        }
                        // Photos and videos go through this event's subscribers rather than a list
                        // view's Export call. Here both kinds are requested without the ticked
                        // filter, and no Excel check applies.
                        eventAggregator.GetEvent<ExportPhotosVideosEvent>()
                            .Publish(new ExportPhotosVideosEvent
                            {
                                ExportDirectoryFullname = exportFolder,
                                OnlyTicked = false,
                                IsPhotosExport = true,
                                IsVideosExport = true
                            });

                        senderWorker.ReportProgress(100, (string)FindResource("CommonExportingData"));
                        // The one-second pause keeps the 100% state on screen before
                        // Export_DoComplete hides the progress window.
                        System.Threading.Thread.Sleep(1000);
                    }
                    else if (exportCurrentTab)
                    {
                        // The tab the user is on decides what is exported. For vCard the contacts
                        // view is used instead, which matches the combo box handler that renames
                        // this option to the contacts tab.
                        var listView = applicationCore.ActivatedListView;
                        if (selectedExportType.Equals(ExportType.Vcf))
                        {
                            listView = ServiceLocator.Current.GetInstance<IContactsListView>();
                        }
                        // With no active list view, nothing is exported and no progress is shown,
                        // but the empty subfolder is still created and opened in Explorer.
                        if (listView != null)
                        {
                            // A single export has no per-list steps, so progress jumps to 50 and
                            // then to 100.
                            senderWorker.ReportProgress(50, (string)FindResource("CommonExportingData"));
                            // Photo and video tabs are exported by publishing the event with only
                            // their own kind set, instead of calling Export on the view.
                            if (listView is IPhotosListView)
                            {
                                eventAggregator.GetEvent<ExportPhotosVideosEvent>()
                                    .Publish(new ExportPhotosVideosEvent
                                    {
                                        ExportDirectoryFullname = exportFolder,
                                        OnlyTicked = false,
                                        IsVideosExport = false,
                                        IsPhotosExport = true
                                    });
                            }
                            else if (listView is IVideosListView)
                            {
                                eventAggregator.GetEvent<ExportPhotosVideosEvent>()
                                    .Publish(new ExportPhotosVideosEvent
                                    {
                                        ExportDirectoryFullname = exportFolder,
                                        OnlyTicked = false,
                                        IsVideosExport = true,
                                        IsPhotosExport = false
                                    });
                            }
                            else
                            {
                                listView.Export(new ExportTabEvent
                                {
                                    ExportType = selectedExportType,
                                    TabItemType = listView.GetType(),
                                    OpenExcel = false,
									ExportDirectoryFullName = exportFolder,
                                    OnlyTicked = false
                                }, ref senderWorker);
                            }

                            senderWorker.ReportProgress(100, (string)FindResource("CommonExportingData"));
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    else if (exportOnlyTicked)
                    {
                        foreach (var listView in exportListViews)
                        {
                            // The exporting window's Stop button cancels the rest of the export.
                            if (senderWorker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }
                            // Photo and video views are left out of this loop and covered by the
                            // event published after it with OnlyTicked set, so each list exports
                            // only its ticked items.
                            if (!(listView is IPhotosListView) &&

                                !(listView is IVideosListView))
                            {
                                // As in the all-data loop, a missing Excel installation skips the
                                // list without advancing progress.
                                if (!selectedExportType.Equals(ExportType.Excel) ||
                                    InstalledApplicationUtils.IsExcelInstalled())
                                {
                                    senderWorker.ReportProgress(progress,
                                        (string)FindResource("CommonExportingData"));
                                    progress += tickForOneListView;
                                    listView.Export(new ExportTabEvent
                                    {
                                        ExportType = selectedExportType,
                                        TabItemType = listView.GetType(),
                                        ExportDirectoryFullName = exportFolder,
                                        OpenExcel = false,
                                        OnlyTicked = true
                                    }, ref senderWorker);
                                }
                            }
                        }
                        // OnlyTicked set to true limits the photo and video export to ticked
                        // items.
                        eventAggregator.GetEvent<ExportPhotosVideosEvent>()
                            .Publish(new ExportPhotosVideosEvent
                            {
                                ExportDirectoryFullname = exportFolder,
                                OnlyTicked = true,
                                IsVideosExport = true,
                                IsPhotosExport = true
                            });
                        senderWorker.ReportProgress(100, (string)FindResource("CommonExportingData"));
                        System.Threading.Thread.Sleep(1000);
                    }
                }

                // Explorer opens with /Select on the export folder, which shows its parent with
                // the folder highlighted. This runs whenever the worker was neither cancelled nor
                // threw, even if no list was exported.
                var explorerFullPath = directoryExport.FullName;
                {
                    var argument = string.Format("/Select, {0}", explorerFullPath);
                    var info = new ProcessStartInfo("Explorer.exe", argument);
                    Process.Start(info);
                }
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace when BackgroundWorker hands the
                // exception to Export_DoComplete.
                throw;
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // Click handlers run on the UI thread, so this Invoke runs the delegate straight away.
            Dispatcher.Invoke(
                (Action)
                (() =>
                    {
                        try
                        {
                            var folderSelectDialog = new FolderSelectDialog();
                            folderSelectDialog.Title = (string)FindResource("CommonSelectExportFolder");
                            // The picker opens at the current Location, and Location changes only
                            // when the user confirms a folder. Cancelling keeps the old value.
                            string defaultPath = Model.Location;
                            folderSelectDialog.InitialDirectory = defaultPath;
                            // The dialog hides itself while the picker is open and shows itself
                            // again afterwards, whether or not a folder was chosen.
                            this.Hide();
                            if (folderSelectDialog.ShowDialog(IntPtr.Zero))
                            {
                                Model.Location = folderSelectDialog.FileName;
                            }
                            this.Show();
                        }
                        catch (Exception){}

                    }));
        }

        /// <summary>
        /// This method hides Window.ShowDialog and sets the shell window as owner first; a call
        /// through a Window-typed reference skips that step. If the shell view is not a Window, the
        /// cast gives null and the dialog has no owner.
        /// </summary>
        public bool? ShowDialog()
        {
            Owner = ServiceLocator.Current.GetInstance<IShellView>() as Window;
            return base.ShowDialog();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Hands the named root element to the skin manager; the constructor assigns
            // changeSkinManager before the XAML loads so it is set here.
            changeSkinManager.AddSkinResource(ExportDialogCustomWindow);
        }

        private void ExportTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is unboxed straight to ExportType, so the combo box items must be
            // ExportType values.
            if (((ExportType)ExportTypeComboBox.SelectedItem).Equals(ExportType.Vcf))
            {
                ExportAllDataFromCurrentTabRbTextBlock.Text = (string)FindResource("ExportDialogWindowExportAllDataFromContactsTab");
                // vCard holds contacts only, so exporting every tab is not offered for it, and a
                // checked all-data option falls back to all data of the contacts tab.
                ExportAllDataRb.IsEnabled = false;
                if (ExportAllDataRb.IsChecked == true)
                    ExportAllDataFromCurrentTabRb.IsChecked = true;
            }
            else
            {
                // For other formats the all-data option is enabled again, but a selection that
                // vCard moved to the current-tab option stays there.
                ExportAllDataFromCurrentTabRbTextBlock.Text = (string)FindResource("ExportDialogWindowExportAllDataFromCurrentTab");
                ExportAllDataRb.IsEnabled = true;
            }
        }
		
        /// <summary>
        /// Checks if any data was selected in all tables
        /// </summary>
        public void AnyDataSelected()
        {
            // The scan starts from the fallback of ticked-only disabled and current-tab checked.
            // The first ticked item found in messages, WhatsApp, notes, calendars, contacts or
            // call history re-enables and checks ticked-only and ends the scan. Checking an
            // unchecked radio button raises its Checked handler, so the mode flags follow.
            ExportOnlyTicketDataRb.IsEnabled = false;
            ExportAllDataFromCurrentTabRb.IsChecked = true;
            var messagesListViewModel = ServiceLocator.Current.GetInstance<IMessagesListViewModel>();
            foreach (var contact in messagesListViewModel.ConversationContacts)
            {
                // A ticked conversation counts, and so does any ticked message inside an unticked
                // one.
                if (contact.IsChecked)
                {
                    ExportOnlyTicketDataRb.IsEnabled = true;
                    ExportOnlyTicketDataRb.IsChecked = true;
                    return;
                }
                foreach (var message in contact.Messages)
                {
                    if (message.IsChecked)
                    {
                        ExportOnlyTicketDataRb.IsEnabled = true;
                        ExportOnlyTicketDataRb.IsChecked = true;
                        return;
                    }
                }
            }

            var whatsAppListViewModel = ServiceLocator.Current.GetInstance<IWhatsAppListViewModel>();
            foreach (var contact in whatsAppListViewModel.ConversationContacts)
            {
                if (contact.IsChecked)
                {
                    ExportOnlyTicketDataRb.IsEnabled = true;
                    ExportOnlyTicketDataRb.IsChecked = true;
                    return;
                }
                foreach (var message in contact.WhatsAppMessages)
                {
                    if (message.IsChecked)
                    {
                        ExportOnlyTicketDataRb.IsEnabled = true;
                        ExportOnlyTicketDataRb.IsChecked = true;
                        return;
                    }
                }
            }

            var notesListViewModel = ServiceLocator.Current.GetInstance<INotesListViewModel>();
            foreach (var note in notesListViewModel.Notes)
            {
                if (note.IsChecked)
                {
                    ExportOnlyTicketDataRb.IsEnabled = true;
                    ExportOnlyTicketDataRb.IsChecked = true;
                    return;
                }
            }

            var calendarsListViewModel = ServiceLocator.Current.GetInstance<ICalendarsListViewModel>();
            foreach (var contactItem in calendarsListViewModel.CalendarItems)
            {
                if (contactItem.IsChecked)
                {
                    ExportOnlyTicketDataRb.IsEnabled = true;
                    ExportOnlyTicketDataRb.IsChecked = true;
                    return;
                }
            }

            var contactsListViewModel = ServiceLocator.Current.GetInstance<IContactsListViewModel>();
            foreach (var contact in contactsListViewModel.Contacts)
            {
                if (contact.IsChecked)
                {
                    ExportOnlyTicketDataRb.IsEnabled = true;
                    ExportOnlyTicketDataRb.IsChecked = true;
                    return;
                }
            }

            var callHistoryListViewModel = ServiceLocator.Current.GetInstance<ICallHistoryListViewModel>();
            foreach (var callHistory in callHistoryListViewModel.CallHistory)
            {
                if (callHistory.IsChecked)
                {
                    ExportOnlyTicketDataRb.IsEnabled = true;
                    ExportOnlyTicketDataRb.IsChecked = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Lets callers holding only IExportDialogWindow hide the dialog through Window.Hide.
        /// </summary>
        void IExportDialogWindow.Hide()
        {
            Hide();
        }
    }
}
