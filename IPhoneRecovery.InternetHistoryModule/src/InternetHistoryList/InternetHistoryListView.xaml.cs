/*
 * Code-behind for the internet history grid. It keeps search text received through the event
 * aggregator and offers a predicate that matches entries against it. It exports the model's
 * entries to XML, Excel and CSV files, and it ticks or unticks rows in bulk. It also builds a
 * license notice with an upgrade link. Export snapshots the collection on the UI dispatcher before
 * writing any file. SetLicenseTextVariables must run before SetLicenseText, because SetLicenseText
 * formats the counts stored by that call. Clicking the upgrade link publishes an analytics event,
 * queues the link to open, and asks the shell to activate or upgrade.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Events;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Infrastructure.Controls;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Export;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.InternetHistoryModule.Model;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Windows.Controls;

namespace IPhoneRecovery.InternetHistoryModule.InternetHistoryList
{
    public partial class InternetHistoryListView : UserControl, IInternetHistoryListView
    {
        /// <summary>
        /// These four counts stay 0 until SetLicenseTextVariables stores values, so an earlier
        /// SetLicenseText call shows zeros.
        /// </summary>
        private int displayedDeleted;
        private int totalDeleted;
        private int displayedExisting;
        private int totalExisting;

        private readonly ILoggerFacade logger;
        /// <summary>
        /// Supplies the UI dispatcher that Export uses to copy the model's collection.
        /// </summary>
        private readonly IRegionsService regionsService;
        private readonly IApplicationSettings applicationSettings;
        /// <summary>
        /// Supplies the purchase URLs that SetLicenseText puts into the upgrade hyperlink.
        /// </summary>
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;
        /// <summary>
        /// Starts empty and is only ever replaced by non-null text, so FilterData can call ToLower
        /// on it safely. An empty value matches every entry, because StartsWith("") is true.
        /// </summary>
        public string SearchText = string.Empty;

        public InternetHistoryListView(IEventAggregator eventAggregator, ILoggerFacade logger,
            IRegionsService regionsService, IApplicationSettings applicationSettings,
            IApplicationConfigurationLoader applicationConfigurationLoader)
        {
            InitializeComponent();
            this.logger = logger;
            this.regionsService = regionsService;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            // The event is shared by all tabs, so SearchTextOnView discards events aimed at other
            // tab types.
            eventAggregator.GetEvent<SearchTextEvent>().Subscribe(SearchTextOnView);
            LanguagesManager.SetLanguageDictionary(Resources);
        }

        /// <summary>
        /// Uses event aggregator to search text inside appropriate tab.
        /// </summary>
        /// <param name="searchTextEvent"></param>
        private void SearchTextOnView(SearchTextEvent searchTextEvent)
        {
            // A null Text is ignored rather than stored, which keeps SearchText non-null. Only the
            // field is updated here; no view is refreshed by this method.
            if (searchTextEvent.TabItemType == typeof (InternetHistoryListView) && searchTextEvent.Text != null)
            {
                SearchText = searchTextEvent.Text;
            }
        }

        /// <summary>
        /// Checks whether the entry's title, last visited date or URL starts with the search text.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool FilterData(object item)
        {
            // A null item gives null and falls through to false. An item of another type throws
            // InvalidCastException instead.
            var internetHistoryEntry = (InternetHistoryEntry) item;
            if (internetHistoryEntry != null)
            {
                // Case-insensitive prefix match on any of three fields, with null fields treated
                // as empty. For example, search text "goo" matches the title "Google Search" but
                // not "My Google".
                return
                    StringUtils.NullToEmpty(internetHistoryEntry.Title).ToLower().StartsWith(
                        SearchText.ToLower()) ||
                    StringUtils.NullToEmpty(internetHistoryEntry.LastVisitedDate).ToLower().StartsWith(
                        SearchText.ToLower()) ||
                    StringUtils.NullToEmpty(internetHistoryEntry.UrlShort).ToLower().StartsWith(
                        SearchText.ToLower());
            }
            return false;
        }

        public IInternetHistoryListViewModel Model
        {
            // Model is simply the DataContext. It reads as null when the DataContext holds some
            // other type.
            get { return DataContext as IInternetHistoryListViewModel; }
            set { DataContext = value; }
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // The cast throws for a non-Hyperlink sender, so the null check only covers a null
            // sender. Nothing opens when there is no absolute URI.
            var hyperlink = (Hyperlink) sender;
            if (hyperlink != null && hyperlink.NavigateUri != null &&
                !string.IsNullOrEmpty(hyperlink.NavigateUri.AbsoluteUri))
            {
                HyperlinkUtils.ExecuteHyperlink(hyperlink.NavigateUri.AbsoluteUri);
            }
        }

        /// <summary>
        /// Creates export directory. Depending on Export Type and settings fills containers or lists and calls export methods with them.
        /// Exports to XML, Excel and CSV.
        /// </summary>
        /// <param name="exportTabEvent"></param>
        public void Export(ExportTabEvent exportTabEvent, ref BackgroundWorker worker)
        {
            try
            {
                // Events for other tabs are ignored without any output.
                if (exportTabEvent.TabItemType == typeof (InternetHistoryListView))
                {
                    // All formats are written under an "Internet History" subfolder.
                    // CreateDirectory also succeeds when the folder already exists.
                    var exportDirectory = Path.Combine(exportTabEvent.ExportDirectoryFullName,
                                                       "Internet History");
                    var directoryInfo = Directory.CreateDirectory(exportDirectory);

                    if (directoryInfo.Exists)
                    {
                        List<InternetHistoryEntry> internetHistoryEntriesList = null;
                        // Invoke blocks until the UI thread has copied the collection into a new
                        // list. Later filtering and writing then work on that list, not on the
                        // bound collection, although the entry objects themselves are shared.
                        regionsService.CurrentDispatcher.Invoke(
                            new Action(() => { internetHistoryEntriesList = Model.InternetHistoryEntriesList.ToList(); })
                            );

                        // With ExportType.All, the three blocks run in order: XML, Excel, then
                        // CSV. An exception in one jumps to the catch, so the later formats are
                        // not written.
                        if (exportTabEvent.ExportType.Equals(ExportType.Xml) ||
                            exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            //Export XML files
                            var container = new InternetHistoryContainer();
                            // FindAll returns a new list of ticked entries. If nothing is ticked,
                            // an empty container is still exported.
                            if (exportTabEvent.OnlyTicked)
                            {
                                container.Items =
                                    internetHistoryEntriesList.FindAll(
                                        c => (c.IsChecked));
                            }
                            else
                            {
                                container.Items = internetHistoryEntriesList;
                            }
                            ExportUtils<InternetHistoryContainer>.ExportToXml(directoryInfo.FullName,
                                                                              "Internet History",
                                                                              container);
                        }

                        if (exportTabEvent.ExportType.Equals(ExportType.Excel) ||
                            exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            //Export Excel files
                            if (exportTabEvent.OnlyTicked)
                            {
                                // Each format filters the ticked entries separately, so a check
                                // box changed mid-export can make the XML, Excel and CSV outputs
                                // differ.
                                ExportUtils<InternetHistoryEntry>.ExportToExcel(directoryInfo.FullName,
                                                                                "Internet History",
                                                                                internetHistoryEntriesList.FindAll(
                                                                                    c => (c.IsChecked)),
                                                                                exportTabEvent.OpenExcel);
                            }
                            else
                            {
                                ExportUtils<InternetHistoryEntry>.ExportToExcel(directoryInfo.FullName,
                                                                                "Internet History",
                                                                                internetHistoryEntriesList,
                                                                                exportTabEvent.OpenExcel);
                            }
                        }

                        if (exportTabEvent.ExportType.Equals(ExportType.Csv) ||
                            exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            //Export CSV files
                            if (exportTabEvent.OnlyTicked)
                            {
                                ExportUtils<InternetHistoryEntry>.ExportToCsv(directoryInfo.FullName,
                                                                              "Internet History",
                                                                              internetHistoryEntriesList.FindAll(
                                                                                  c => (c.IsChecked)));
                            }
                            else
                            {
                                ExportUtils<InternetHistoryEntry>.ExportToCsv(directoryInfo.FullName,
                                                                              "Internet History",
                                                                              internetHistoryEntriesList);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including directory creation, is logged at high priority and then
                // reported through a localized message box. Export itself does not rethrow.
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
                MessageBox.Show(
                    (string) FindResource("InternetHistoryListViewExportFailedBoxMessage"),
                    (string) FindResource("InternetHistoryListViewExportFailedBoxTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// DataGrid.Items reflects the grid's current view, so rows hidden by a filter keep their
        /// check state. The ToList copy is taken before any IsChecked change is made.
        /// </summary>
        public void UncheckAll()
        {
            //fix for crossthread exception
            InternetHistoryDataGrid.Items.OfType
                <InternetHistoryEntry>().ToList().ForEach(x => x.IsChecked = false);
        }

        /// <summary>
        /// Header check box handler. IsChecked is nullable, so an indeterminate (null) state takes
        /// the untick branch.
        /// </summary>
        private void UpCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                if (((CheckBox) sender).IsChecked == true)
                {
                    //fix for crossthread exception
                    InternetHistoryDataGrid.Items.OfType
                        <InternetHistoryEntry>().ToList().ForEach(x => x.IsChecked = true);
                }
                else
                {
                    //fix for crossthread exception
                    InternetHistoryDataGrid.Items.OfType
                        <InternetHistoryEntry>().ToList().ForEach(x => x.IsChecked = false);
                }
            }
        }

        /// <summary>
        /// Exposes the grid control itself, so callers can work with the grid directly.
        /// </summary>
        public Microsoft.Windows.Controls.DataGrid ListViewDataGrid()
        {
            return InternetHistoryDataGrid;
        }

        /// <summary>
        /// These counts are only stored here; nothing is redrawn until SetLicenseText runs.
        /// </summary>
        public void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting,
                                            int totalExisting)
        {
            this.displayedDeleted = displayedDeleted;
            this.totalDeleted = totalDeleted;
            this.displayedExisting = displayedExisting;
            this.totalExisting = totalExisting;
        }

        public bool IsLicenseTextVisible()
        {
            // Only Visible counts as shown; both Hidden and Collapsed return false.
            if (LicenseTextBlock.Visibility.Equals(Visibility.Visible))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hiding uses Collapsed rather than Hidden, so the notice gives up its layout space.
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

        /// <summary>
        /// Rebuilds the notice from scratch: count text, a line break, then the upgrade hyperlink.
        /// </summary>
        public void SetLicenseText(bool isDeletedOnly)
        {
            InlineCollection inlines = LicenseTextBlock.Inlines;
            // Clearing first stops repeated calls from stacking duplicate notices and hyperlinks.
            inlines.Clear();

            // The deleted-only format gets two arguments; the other format gets four, in order.
            // For example, counts 5, 40, 10, 200 fill the second format as deleted 5 of 40 and
            // existing 10 of 200.
            if (isDeletedOnly)
            {
                inlines.Add(new Run(string.Format((string)FindResource("InternetHistoryListViewShowingXYDeletedItems"),
                                                  displayedDeleted, totalDeleted)));
            }
            else
            {
                inlines.Add(
                    new Run(
                        string.Format(
                            (string) FindResource(
                                "InternetHistoryListViewShowingXYDeletedItemsAndXYExistingItems"),
                            displayedDeleted, totalDeleted, displayedExisting, totalExisting)));
            }

            inlines.Add(new LineBreak());

            // The family message and link are the defaults. Only PremiumPlusExpired switches to
            // the enterprise message and the discounted URL.
            var upgradeMessage = (string) FindResource("InternetHistoryListViewPleaseUpgradeToFullVersion");
            string linkLocation = applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl;

            if (applicationSettings.LicenseMode.Equals(LicenseMode.PremiumPlusExpired))
            {
                upgradeMessage = (string)FindResource("InternetHistoryListViewPleaseUpgradeToEnterpriseVersion");
                linkLocation = applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl;
            }

            var run = new Run(upgradeMessage);
            // new Uri throws if the configured URL is null or is not a valid absolute URI.
            // SetLicenseText does not catch that exception.
            var hyperlink = new Hyperlink(run) { NavigateUri = new Uri(linkLocation) };
            // Each rebuild attaches the handler to a freshly created hyperlink. The old hyperlink
            // was removed by the Clear above.
            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            inlines.Add(hyperlink);
        }

        /// <summary>
        /// Handles a click on the upgrade link. The analytics label depends only on the license
        /// mode: Premium gives "family", and every other mode gives "enterprise".
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Every exception is swallowed. If the analytics lookup fails, the link is not opened
            // and the shell prompt does not run.
            try
            {
                //Publish analytics event
                var analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                if (applicationSettings.LicenseMode.Equals(LicenseMode.Premium))
                {
                    analyticsApi.PublishButtonEvent("Buy now - family");
                }
                else
                {
                    analyticsApi.PublishButtonEvent("Buy now - enterprise");
                }

                //Hyperlink navigation
                //Fix for main thread blocking caused by recreating previous frame's notification
                Dispatcher.BeginInvoke(
                    new Action(
                        () => HyperlinkUtils.ExecuteHyperlink(e.Uri.AbsoluteUri)));

                //Check if license requires activation prompt
                //Use ServiceLocator as otherwise circular dependency is created
                var shellView = ServiceLocator.Current.GetInstance<IShellView>();
                // This runs synchronously, before the link queued with BeginInvoke is opened on
                // the dispatcher.
                shellView.ActivateOrUpgrade();
            }
            catch (Exception)
            {
            }
        }
    }
}
