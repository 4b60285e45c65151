/*
 * Displays recovered notes in a data grid, exports them and shows a notice about how many items
 * are visible under the current licence. The constructor subscribes to search-text events, and
 * those events update SearchText, which FilterData matches against each note. Export reads the
 * notes from the view model on the UI dispatcher and then writes them to XML, Excel or CSV. The
 * counts must be passed to SetLicenseTextVariables before SetLicenseText builds the notice from
 * them. Clicking the notice's link records an analytics event and opens the buy page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Shapes;
using IPhoneRecovery.Infrastructure.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Windows.Controls;
using System.ComponentModel;
using IPhoneRecovery.Infrastructure.Export;
using IPhoneRecovery.Models.Notes;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Util;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Infrastructure.Controls;


namespace IPhoneRecovery.NotesModule.NotesList
{
    /// <summary>
    /// Interaction logic for NotesListView.xaml
    /// </summary>
    public partial class NotesListView : UserControl, INotesListView
    {
        /// <summary>
        /// Prefix that FilterData matches against. It starts empty, so every note passes until a
        /// search event arrives.
        /// </summary>
        public string SearchText = string.Empty;

        /// <summary>
        /// Wraps DataContext. The getter returns null when the DataContext is not an
        /// INotesListViewModel.
        /// </summary>
        public INotesListViewModel ViewModel
        {
            get { return DataContext as INotesListViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Counts cached by SetLicenseTextVariables and read only by SetLicenseText when it formats
        /// the notice.
        /// </summary>
        private int displayedDeleted;
        private int totalDeleted;
        private int displayedExisting;
        private int totalExisting;

        private ILoggerFacade logger;
        private IRegionsService regionsService;
        private IApplicationSettings applicationSettings;
        private IApplicationConfigurationLoader applicationConfigurationLoader;

        /// <summary>
        /// Subscribes to SearchTextEvent so that searches from elsewhere in the application reach
        /// SearchTextOnView.
        /// </summary>
        public NotesListView(IEventAggregator eventAggregator, ILoggerFacade logger, IRegionsService regionsService, IApplicationSettings applicationSettings, IApplicationConfigurationLoader applicationConfigurationLoader)
        {
            InitializeComponent();
            this.logger = logger;
            this.regionsService = regionsService;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            eventAggregator.GetEvent<SearchTextEvent>().Subscribe(SearchTextOnView);

            // Loads the language dictionary into Resources so that the string keys used later with
            // FindResource resolve.
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        /// <summary>
        /// Takes part only when the event targets this view type, and writes into a "Notes"
        /// subfolder of the chosen export directory.
        /// </summary>
        public void Export(IPhoneRecovery.ApplicationSettings.ExportTabEvent exportTabEvent, ref BackgroundWorker worker)
        {
            try
            {
                if (exportTabEvent.TabItemType == typeof(NotesListView))
                {
                    string exportPath = System.IO.Path.Combine(exportTabEvent.ExportDirectoryFullName, "Notes");
                    // CreateDirectory also succeeds when the folder already exists, so repeated
                    // exports reuse it.
                    System.IO.DirectoryInfo exportDestination = System.IO.Directory.CreateDirectory(exportPath);
                    if (exportDestination.Exists)
                    {
                        List<Note> notes = null;
                        // Notes are copied to a list on the UI dispatcher because the view model
                        // is owned by the UI thread. Invoke blocks until the copy is done, so the
                        // list is filled before any writer uses it.
                        regionsService.CurrentDispatcher.Invoke((Action)(() => { notes = ViewModel.Notes.ToList(); }));

                        // The ExportType.All value satisfies all three format checks, so it
                        // produces an XML file, an Excel file and a CSV file in turn.
                        if (exportTabEvent.ExportType.Equals(ExportType.Xml) || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            NotesContainer container = new NotesContainer();
                            // When OnlyTicked is set, only notes whose IsChecked is true are
                            // written, in every format.
                            if (exportTabEvent.OnlyTicked)
                            {
                                container.Items = notes.FindAll(c => c.IsChecked);
                            }
                            else
                            {
                                container.Items = notes;
                            }
                            IPhoneRecovery.Infrastructure.Export.ExportUtils<NotesContainer>.ExportToXml(exportDestination.FullName, "Notes", container);
                        }
                        if (exportTabEvent.ExportType.Equals(ExportType.Excel) || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            if (exportTabEvent.OnlyTicked)
                            {
                                IPhoneRecovery.Infrastructure.Export.ExportUtils<Note>.ExportToExcel(exportDestination.FullName, "Notes", notes.FindAll(c => c.IsChecked), exportTabEvent.OpenExcel);
                            }
                            else
                            {
                                IPhoneRecovery.Infrastructure.Export.ExportUtils<Note>.ExportToExcel(exportDestination.FullName, "Notes", notes, exportTabEvent.OpenExcel);
                            }
                        }
                        if (exportTabEvent.ExportType.Equals(ExportType.Csv) || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            if (exportTabEvent.OnlyTicked)
                            {
                                IPhoneRecovery.Infrastructure.Export.ExportUtils<Note>.ExportToCsv(exportDestination.FullName, "Notes", notes.FindAll(c => c.IsChecked));
                            }
                            else
                            {
                                IPhoneRecovery.Infrastructure.Export.ExportUtils<Note>.ExportToCsv(exportDestination.FullName, "Notes", notes);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // A failure at any step stops the remaining formats. It is logged and reported
                // with a localized message box.
                logger.Log(e.ToString(), Category.Exception, Priority.High);
                MessageBox.Show((string)this.FindResource("NotesListViewExportFailedBoxMessage"), (string)this.FindResource("NotesListViewExportFailedBoxTitle"),
                     System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Accepts only events addressed to this view type that carry non-null text. It stores the
        /// text but does not refresh the grid itself.
        /// </summary>
        private void SearchTextOnView(SearchTextEvent searchTextEvent)
        {
            if (searchTextEvent.TabItemType == typeof(NotesListView) && searchTextEvent.Text != null)
            {
                SearchText = searchTextEvent.Text;
            }
        }

        /// <summary>
        /// Casts with a hard cast, so an item that is not a Note throws rather than returning
        /// false. Only a null item is rejected.
        /// </summary>
        private bool FilterData(object item)
        {
            Note c = (Note)item;
            if (c == null)
                return false;

            // Case-insensitive prefix match on the title, the summary and the two dates, treated
            // as text. For example, a SearchText of "gro" matches the title "Grocery list". An
            // empty SearchText matches every note because StartsWith("") is true.
            return (StringUtils.NullToEmpty(c.Title).ToLower().StartsWith(SearchText.ToLower()) ||
                     (StringUtils.NullToEmpty(c.Summary).ToLower().StartsWith(SearchText.ToLower()) ||
                      (StringUtils.NullToEmpty(c.CreationDate).ToLower().StartsWith(SearchText.ToLower()) ||
                       (StringUtils.NullToEmpty(c.CreationDate).ToLower().StartsWith(SearchText.ToLower()) ||
                        (StringUtils.NullToEmpty(c.ModificationDate).ToLower().StartsWith(SearchText.ToLower()))))));
        }

        private void NotesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void Grid_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
        }

        /// <summary>
        /// Items enumerates the grid's current view, so while a filter is applied only the notes
        /// that pass it are unchecked.
        /// </summary>
        public void UncheckAll()
        {
            ((List<Note>)NotesDataGrid.Items.OfType<Note>().ToList()).ForEach(x => x.IsChecked = false);
        }

        /// <summary>
        /// Copies the header checkbox state to every note in the grid's view. An indeterminate
        /// (null) state counts as false and unchecks them.
        /// </summary>
        private void UpCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null && ((CheckBox)sender).IsChecked.GetValueOrDefault(false))
            {
                ((List<Note>)NotesDataGrid.Items.OfType<Note>().ToList()).ForEach(x => x.IsChecked = true);
            }
            else if (sender != null && !((CheckBox)sender).IsChecked.GetValueOrDefault(false))
            {
                ((List<Note>)NotesDataGrid.Items.OfType<Note>().ToList()).ForEach(x => x.IsChecked = false);
            }
        }

        /// <summary>
        /// Exposes the grid so that callers can work with it directly.
        /// </summary>
        public Microsoft.Windows.Controls.DataGrid ListViewDataGrid()
        {
            return NotesDataGrid;
        }

        /// <summary>
        /// Stores the counts only. SetLicenseText must be called afterwards for them to appear.
        /// </summary>
        public void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting)
        {
            this.displayedDeleted = displayedDeleted;
            this.totalDeleted = totalDeleted;
            this.displayedExisting = displayedExisting;
            this.totalExisting = totalExisting;
        }

        /// <summary>
        /// Collapsed rather than Hidden, so the notice frees its layout space when it is hidden.
        /// </summary>
        public void SetVisibilityLicenseText(bool isVisible)
        {
            if (isVisible)
            {
                LicenseTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                LicenseTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        public bool IsLicenseTextVisible()
        {
            if (LicenseTextBlock.Visibility.Equals(Visibility.Visible))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the notice from scratch. The first line reports the counts, a line break
        /// follows, and the last part is a link. The format arguments are passed in the order
        /// displayed deleted, total deleted, then displayed existing and total existing when both
        /// kinds are shown.
        /// </summary>
        public void SetLicenseText(bool isDeletedOnly)
        {
            InlineCollection inlines = LicenseTextBlock.Inlines;
            // Clearing first keeps repeated calls from stacking earlier text.
            inlines.Clear();
            if (isDeletedOnly)
            {
                inlines.Add(new Run(string.Format((string)this.FindResource("NotesListViewShowingXYDeletedItems"), displayedDeleted, totalDeleted)));
            }
            else
            {
                inlines.Add(new Run(string.Format((string)this.FindResource("NotesListViewShowingXYDeletedItemsAndXYExistingItems"), displayedDeleted, totalDeleted, displayedExisting, totalExisting)));
            }
            inlines.Add(new LineBreak());
            string pleaseUpgrade = (string)this.FindResource("NotesListViewPleaseUpgradeToFullVersion");
            string link = applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl;
            // Enterprise licence mode replaces both the upgrade wording and the link target. Every
            // other mode keeps the FamBuyUrl values.
            if (applicationSettings.LicenseMode.Equals(LicenseMode.Enterprise))
            {
                pleaseUpgrade = (string)this.FindResource("NotesListViewPleaseUpgradeToEnterpriseVersion");
                link = applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl;
            }
            Run r = new Run(pleaseUpgrade);
            // new Uri throws if the configured link is not a valid absolute URI, so the notice
            // would stop at the line break.
            Hyperlink h = new Hyperlink(r); h.NavigateUri = new Uri(link);
            h.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(Hyperlink_RequestNavigate);
            inlines.Add(h);
        }

        /// <summary>
        /// Publishes a "family" button event in Family mode and an "enterprise" event in any other
        /// mode. It then opens the buy page and asks the shell to activate or upgrade.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                IAnalyticsApi analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                if (applicationSettings.LicenseMode.Equals(LicenseMode.Family))
                {
                    analyticsApi.PublishButtonEvent("Buy now - family");
                }
                else
                {
                    analyticsApi.PublishButtonEvent("Buy now - enterprise");
                }
                // BeginInvoke queues the browser launch, so it runs after this handler returns
                // instead of inside the navigation event.
                this.Dispatcher.BeginInvoke((Action)(() => { HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl); }));

                var shellView = ServiceLocator.Current.GetInstance<IShellView>();
                shellView.ActivateOrUpgrade();
            }
            catch (Exception) { }
        }
    }
}
