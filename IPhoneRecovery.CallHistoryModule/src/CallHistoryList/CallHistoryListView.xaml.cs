/*
 * Shows call-history records in a WPF list view. It keeps a search prefix that arrives through the
 * event aggregator and applies it in a prefix filter, exports the view model's records to XML,
 * Excel and CSV under a "Call History" folder, ticks and unticks rows, and builds a license notice
 * with an upgrade hyperlink. The search handler and Export act only when the event's TabItemType
 * is this view's type, so events meant for other tabs are ignored. SetLicenseTextVariables must
 * run before SetLicenseText, because the notice formats the four counts that call stores. Export
 * reads the collection through the regions dispatcher, so it can be called off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.CallHistoryModule.CalendarsList;
using IPhoneRecovery.CallHistoryModule.Services;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Export;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models.CallHistory;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.CallHistoryModule.CallHistoryList
{
    public partial class CallHistoryListView : ICallHistoryListView, IListView
    {
        /// <summary>
        /// Prefix used by FilterData. It starts empty, and an empty prefix matches every record
        /// whose five checked fields are all non-null, since StartsWith("") is true.
        /// </summary>
        public string SearchText = string.Empty;
        private bool _timeline = true;
        /// <summary>
        /// These four counts are set by SetLicenseTextVariables and formatted into the notice by
        /// SetLicenseText. They stay zero until that method is called.
        /// </summary>
        private int displayedDeleted;
        private int totalDeleted;
        private int displayedExisting;
        private int totalExisting;

        private Microsoft.Practices.Composite.Logging.ILoggerFacade logger;

        private readonly IChangeSkinManager changeSkinManager;

        private ICallHistoryService callHistoryService;

        private IRegionsService regionsService;

        private IApplicationSettings applicationSettings;

        private IApplicationConfigurationLoader applicationConfigurationLoader;

        public CallHistoryListView(IEventAggregator eventAggregator, IChangeSkinManager changeSkinManager, IRegionsService regionsService, IApplicationSettings applicationSettings, IApplicationConfigurationLoader applicationConfigurationLoader)
        {
            this.changeSkinManager = changeSkinManager;

            // InitializeComponent creates the named elements, such as LicenseTextBlock and
            // CallHistoryDataGrid, that the later methods use.
            InitializeComponent();

            this.regionsService = regionsService;

            this.applicationSettings = applicationSettings;

            this.applicationConfigurationLoader = applicationConfigurationLoader;

            // The subscription receives search text published for every tab. SearchTextOnView
            // keeps only the text aimed at this view's type.
            eventAggregator.GetEvent<SearchTextEvent>().Subscribe(SearchTextOnView);

            // Loads the language dictionary into Resources, where SetLicenseText looks up its
            // format strings with FindResource.
            LanguagesManager.SetLanguageDictionary(Resources);
        }

        #region ICallHistoryListView Members

        /// <summary>
        /// The view model lives in DataContext, so bindings and Export use the same object. The
        /// getter returns null if DataContext holds any other type.
        /// </summary>
        public ICallHistoryListViewModel ViewModel
        {
            get { return DataContext as ICallHistoryListViewModel; }
            set { DataContext = value; }
        }

        #endregion ICallHistoryListView Members

        private void SearchTextOnView(SearchTextEvent searchTextEvent)
        {
            if (searchTextEvent.TabItemType == typeof(CallHistoryListView))
            {
                // A null text leaves the previous search in place instead of clearing it.
                if (searchTextEvent.Text != null)
                    SearchText = searchTextEvent.Text;
            }
        }

        /// <summary>
        /// Case-insensitive prefix match against any of five fields. For example, a SearchText of
        /// "+44" accepts a record whose Address is "+447..." even when no other field matches.
        /// </summary>
        private bool FilterData(object item)
        {
            // A non-CallHistory object makes this cast throw. A null item casts to null and is
            // rejected by the check below.
            var data = (CallHistory)item;
            // A record with any of these five fields null is hidden, even if another field would
            // match.
            if (data == null || data.FlagStatus == null || data.Address == null || data.Date == null ||
                data.MobileCountryCodeLabel == null || data.MobileNetworkCodeLabel == null)
            {
                return false;
            }

            return data.FlagStatus.ToLower().StartsWith(SearchText.ToLower()) ||
                   data.Address.ToLower().StartsWith(SearchText.ToLower()) ||
                   data.Date.ToLower().StartsWith(SearchText.ToLower()) ||
                   data.MobileCountryCodeLabel.ToLower().StartsWith(SearchText.ToLower()) ||
                   data.MobileNetworkCodeLabel.ToLower().StartsWith(SearchText.ToLower());
        }

        public void Export(ExportTabEvent exportTabEvent, ref BackgroundWorker worker)
        {
            try
            {
                if (exportTabEvent.TabItemType == typeof(CallHistoryListView))
                {
                    string dir = System.IO.Path.Combine(exportTabEvent.ExportDirectoryFullName, "Call History");
                    // CreateDirectory returns the folder if it already exists, so repeated exports
                    // write into the same "Call History" folder.
                    System.IO.DirectoryInfo exportDirInfo = System.IO.Directory.CreateDirectory(dir);
                    if (exportDirInfo.Exists)
                    {

                        List<CallHistory> callHistory = null;

                        // Copies the collection into a List on the regions dispatcher thread,
                        // because this method can run on a background worker. All three exports
                        // then read this list.
                        regionsService.CurrentDispatcher.Invoke(new Action(() =>
                            {
                                callHistory = ViewModel.CallHistory.ToList();
                            }));

                        // ExportType.All passes each of the three checks, so XML, Excel and CSV
                        // files are written in that order.
                        if (exportTabEvent.ExportType.Equals(ExportType.Xml)
                            || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            // The XML export wraps the records in a container object instead of
                            // serializing the list directly.
                            var callHistoryContainer = new CallHistoryContainer();
                            if (exportTabEvent.OnlyTicked)
                            {
                                // OnlyTicked keeps only records with IsChecked true. If nothing is
                                // ticked, the export receives an empty list.
                                callHistoryContainer.Items = callHistory.FindAll(c => c.IsChecked);
                            }
                            else
                            {
                                callHistoryContainer.Items = callHistory;
                            }

                            ExportUtils<CallHistoryContainer>.ExportToXml(exportDirInfo.FullName, "Call History", callHistoryContainer);
                        }

                        if (exportTabEvent.ExportType.Equals(ExportType.Excel)
                            || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            if (exportTabEvent.OnlyTicked)
                            {
                                ExportUtils<CallHistory>.ExportToExcel(exportDirInfo.FullName, "Call History",
                                callHistory.FindAll(c => c.IsChecked), exportTabEvent.OpenExcel);
                            }
                            else
                            {
                                // OpenExcel is passed only to the Excel export; the XML and CSV
                                // calls take no such flag.
                                ExportUtils<CallHistory>.ExportToExcel(exportDirInfo.FullName, "Call History",
                     callHistory, exportTabEvent.OpenExcel);
                            }

                        }

                        if (exportTabEvent.ExportType.Equals(ExportType.Csv)
                            || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            if (exportTabEvent.OnlyTicked)
                            {
                                ExportUtils<CallHistory>.ExportToCsv(exportDirInfo.FullName, "Call History",
                                callHistory.FindAll(c => c.IsChecked));
                            }
                            else
                            {
                                ExportUtils<CallHistory>.ExportToCsv(exportDirInfo.FullName, "Call History", callHistory);

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows the original exception with its stack trace, so failures still reach
                // the caller.
                throw;
            }
        }

        private void CallHistoryListView_OnInitialized(object sender, EventArgs e)
        {
            // Registers the user control with the skin manager once the view has been initialized.
            changeSkinManager.AddModuleButtonResource(CallHistoryListViewUserControl);
        }

        public void UncheckAll()
        {
            // ToList copies the grid's current items first, so the IsChecked setters run over a
            // fixed list.
            CallHistoryDataGrid.Items.OfType<CallHistory>().ToList().ForEach(x => x.IsChecked = false);
        }

        private void UpCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                // IsChecked is a bool?. Anything other than true, whether false or indeterminate
                // null, unticks every row.
                if (((CheckBox)sender).IsChecked == true)
                {
                    CallHistoryDataGrid.Items.OfType<CallHistory>().ToList().ForEach(x => x.IsChecked = true);
                    return;
                }

                CallHistoryDataGrid.Items.OfType<CallHistory>().ToList().ForEach(x => x.IsChecked = false);
            }
        }

        public Microsoft.Windows.Controls.DataGrid ListViewDataGrid()
        {
            return CallHistoryDataGrid;
        }

        /// <summary>
        /// Only stores the counts. Call SetLicenseText afterwards to show them.
        /// </summary>
        public void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting)
        {
            this.displayedDeleted = displayedDeleted;
            this.totalDeleted = totalDeleted;
            this.displayedExisting = displayedExisting;
            this.totalExisting = totalExisting;
        }

        public bool IsLicenseTextVisible()
        {
            // Only Visible counts as shown; Hidden and Collapsed both return false.
            if (LicenseTextBlock.Visibility.Equals(Visibility.Visible))
            {
                return true;
            }
            return false;
        }

        public void SetVisibilityLicenseText(bool isVisible)
        {
            if (isVisible)
            {
                LicenseTextBlock.Visibility = Visibility.Visible;
                return;
            }
            // Collapsed, not Hidden, so the block takes up no layout space.
            LicenseTextBlock.Visibility = Visibility.Collapsed;
        }

        public void SetLicenseText(bool isDeletedOnly)
        {
            // Clears the inlines first, so repeated calls replace the notice instead of appending
            // another copy.
            var stack = LicenseTextBlock.Inlines;
            stack.Clear();
            if (isDeletedOnly)
            {
                // The deleted-only format takes two arguments, for example 5 shown of 20 deleted.
                // The other format also takes the two existing-item counts.
                stack.Add(new Run(string.Format(this.FindResource("CallHistoryListViewShowingXYDeletedItems").ToString(),
                    displayedDeleted, totalDeleted)));
            }
            else
            {
                stack.Add(new Run(string.Format((string)this.FindResource("CallHistoryListViewShowingXYDeletedItemsAndXYExistingItems"), displayedDeleted, totalDeleted, displayedExisting, totalExisting)));
            }
            stack.Add(new LineBreak());

            // Starts with the family wording and buy URL. Enterprise license mode replaces both.
            string phrase = this.FindResource("CallHistoryListViewPleaseUpgradeToFullVersion").ToString();
            string url = applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl;

            if (applicationSettings.LicenseMode.Equals(ApplicationSettings.Licence.LicenseMode.Enterprise))
            {
                phrase = this.FindResource("CallHistoryListViewPleaseUpgradeToEnterpriseVersion").ToString();
                url = applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl;
            }

            var run = new Run(phrase);
            // The Uri constructor throws if the configured URL is null or not a valid absolute
            // URI.
            var hyperlink = new Hyperlink(run)
            {
                NavigateUri = new Uri(url)
            };
            // Clicking a Hyperlink outside a navigation host only raises RequestNavigate, so this
            // handler opens the link itself.
            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            stack.Add(hyperlink);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                var analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                // Any license mode other than Family reports the enterprise label.
                if (applicationSettings.LicenseMode.Equals(ApplicationSettings.Licence.LicenseMode.Family))
                    analyticsApi.PublishButtonEvent("Buy now - family");
                else
                    analyticsApi.PublishButtonEvent("Buy now - enterprise");
                // Opening the link's page is queued on the dispatcher so the click handler returns
                // first.
                this.Dispatcher.BeginInvoke(new Action(() => HyperlinkUtils.ExecuteHyperlink(e.Uri != null ? e.Uri.AbsoluteUri : applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl)));

                // After the link is queued, the shell is asked to activate or upgrade. Any
                // exception in this handler is caught and dropped, so a failed click has no
                // visible effect.
                var shellView = ServiceLocator.Current.GetInstance<IShellView>();
                shellView.ActivateOrUpgrade();
            }
            catch (Exception)
            {
            }
        }
    }
}
