/*
 * Shows calendar appointments in a data grid, exports them, and shows a license banner. Export
 * acts only for events aimed at this view type: it copies the model's items on the UI dispatcher,
 * then writes XML, Excel and/or CSV files into a "Calendar" subfolder, optionally keeping only
 * ticked items. The header checkbox and UncheckAll set IsChecked on the items in the grid. The
 * banner is filled in two steps: SetLicenseTextVariables stores the counts, then SetLicenseText
 * formats them and adds an upgrade hyperlink chosen by license mode. A click on that link sends an
 * analytics event, opens the URL and asks the shell to activate or upgrade.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Windows.Controls;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.Infrastructure.Export;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models.Calendar;
using IPhoneRecovery.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using SelectionChangedEventHandler = System.Windows.Controls.SelectionChangedEventHandler;
using DataGrid = Microsoft.Windows.Controls.DataGrid;

namespace IPhoneRecovery.CalendarsModule.CalendarsList
{
    /// <summary>
    /// Interaction logic for CalendarsListView.xaml
    /// </summary>
    public partial class CalendarsListView : ICalendarsListView
    {
        /// <summary>
        /// These four counts are set by SetLicenseTextVariables and read by SetLicenseText; they
        /// stay zero until set.
        /// </summary>
        private int displayedDeleted;
        private int totalDeleted;
        private int displayedExisting;
        private int totalExisting;
        public string SearchText = string.Empty;
        private readonly ILoggerFacade logger;
        private readonly IRegionsService regionsService;
        private readonly IApplicationSettings applicationSettings;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;

        public CalendarsListView(IEventAggregator eventAggregator, IRegionsService regionsService, IApplicationSettings applicationSettings, IApplicationConfigurationLoader applicationConfigurationLoader)
        {
            InitializeComponent();
            this.regionsService = regionsService;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            LanguagesManager.SetLanguageDictionary(Resources);
        }

        public ICalendarsListViewModel Model
        {
            get { return DataContext as ICalendarsListViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Returns without doing anything unless the event names this view type, so each tab
        /// handles only its own export.
        /// </summary>
        public void Export(ExportTabEvent exportTabEvent, ref BackgroundWorker worker)
        {
            try
            {
                if (exportTabEvent.TabItemType == typeof(CalendarsListView))
                {
                    var exportOutputPath = Path.Combine(exportTabEvent.ExportDirectoryFullName, "Calendar");
                    // CreateDirectory also returns an existing folder without error, so repeated
                    // exports reuse the same "Calendar" folder.
                    var exportOutputPathDirectoryInfo = Directory.CreateDirectory(exportOutputPath);

                    if (exportOutputPathDirectoryInfo.Exists)
                    {
                        List<Appointment> calendarItems = null;

                        // The bound collection is read on the UI dispatcher; Invoke waits for the
                        // copy, so calendarItems is set before use, and every format writes the
                        // same snapshot.
                        regionsService.CurrentDispatcher.Invoke(new Action(() =>
                        {
                            calendarItems = Model.CalendarItems.ToList();
                        }));

                        // XML Export ...
                        if (exportTabEvent.ExportType.Equals(ExportType.Xml) || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            var calendarsContainer = new CalendarsContainer();
                            // With OnlyTicked and nothing ticked, an empty list is exported rather
                            // than skipped.
                            if (exportTabEvent.OnlyTicked)
                            {
                                calendarsContainer.Items = calendarItems.FindAll(c => c.IsChecked);
                            }
                            else
                            {
                                calendarsContainer.Items = calendarItems;
                            }
                            ExportUtils<CalendarsContainer>.ExportToXml(exportOutputPathDirectoryInfo.FullName, "Calendar", calendarsContainer);
                        }

                        // Excel Export ...
                        if (exportTabEvent.ExportType.Equals(ExportType.Excel) || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            if (exportTabEvent.OnlyTicked)
                            {
                                ExportUtils<Appointment>.ExportToExcel(exportOutputPathDirectoryInfo.FullName,
                                    "Calendar", calendarItems.FindAll(c => c.IsChecked), exportTabEvent.OpenExcel);
                            }
                            else
                            {
                                ExportUtils<Appointment>.ExportToExcel(exportOutputPathDirectoryInfo.FullName,
                                    "Calendar", calendarItems, exportTabEvent.OpenExcel);
                            }
                        }

                        // CSV Export ...
                        if (exportTabEvent.ExportType.Equals(ExportType.Csv) || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            if (exportTabEvent.OnlyTicked)
                            {
                                ExportUtils<Appointment>.ExportToCsv(exportOutputPathDirectoryInfo.FullName, "Calendar", calendarItems.FindAll(c => c.IsChecked));
                            }
                            else
                            {
                                ExportUtils<Appointment>.ExportToCsv(exportOutputPathDirectoryInfo.FullName, "Calendar", calendarItems);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in any format stops the formats after it and ends with the error
                // message box.
                if (logger != null)
                {
                    logger.Log(ex.ToString(), Category.Exception, Priority.High);
                }
                System.Windows.MessageBox.Show(FindResource("CalendarsListViewExportFailedBoxMessage").ToString(), FindResource("CalendarsListViewExportFailedBoxTitle").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public DataGrid ListViewDataGrid()
        {
            return CalendarItemsDataGrid;
        }

        public void UncheckAll()
        {
            // Items holds what the grid currently shows, so rows hidden by a filter keep their
            // ticks; OfType skips any non-appointment entries.
            var items = CalendarItemsDataGrid.Items.OfType<Appointment>().ToList();
            items.ForEach(x => x.IsChecked = false);
        }

        private void UpCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                // Reads IsChecked instead of assuming the event kind, so one handler can serve
                // both ticking and unticking; a null (indeterminate) state unticks everything.
                if (((CheckBox)sender).IsChecked == true)
                {
                    var items = CalendarItemsDataGrid.Items.OfType<Appointment>().ToList();
                    items.ForEach(x => x.IsChecked = true);
                }
                else
                {
                    var items = CalendarItemsDataGrid.Items.OfType<Appointment>().ToList();
                    items.ForEach(x => x.IsChecked = false);
                }
            }
        }

        public bool IsLicenseTextVisible()
        {
            // Returns false for both Hidden and Collapsed.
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
            }
            else
            {
                // Collapsed rather than Hidden, so the banner gives up its layout space.
                LicenseTextBlock.Visibility = Visibility.Collapsed;
            }
        }

        public void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting)
        {
            this.displayedDeleted = displayedDeleted;
            this.totalDeleted = totalDeleted;
            this.displayedExisting = displayedExisting;
            this.totalExisting = totalExisting;
        }

        /// <summary>
        /// Needs SetLicenseTextVariables first. With deleted-only set and counts 3 of 10, the
        /// resource string receives 3 and 10; otherwise it also receives the existing pair.
        /// </summary>
        public void SetLicenseText(bool isDeletedOnly)
        {
            var inlineCollection = LicenseTextBlock.Inlines;
            // Clearing first makes repeated calls replace the banner instead of appending to it.
            inlineCollection.Clear();
            if (isDeletedOnly)
            {
                inlineCollection.Add(new Run(string.Format(FindResource("CalendarsListViewShowingXYDeletedItems").ToString(), displayedDeleted, totalDeleted)));
            }
            else
            {
                inlineCollection.Add(new Run(string.Format(FindResource("CalendarsListViewShowingXYDeletedItemsAndXYExistingItems").ToString(), displayedDeleted, totalDeleted, displayedExisting, totalExisting)));
            }

            // End line ...
            inlineCollection.Add(new LineBreak());

            // The family text and URL are the default; only Enterprise mode swaps both, and any
            // other mode keeps the family values.
            var licenseText = FindResource("CalendarsListViewPleaseUpgradeToFullVersion").ToString();
            var url = applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl;
            if (applicationSettings.LicenseMode.Equals(LicenseMode.Enterprise))
            {
                licenseText = FindResource("CalendarsListViewPleaseUpgradeToEnterpriseVersion").ToString();
                url = applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl;
            }

            // Hyperlink Text
            var legalRun = new Run(licenseText);
            // new Uri throws for a relative or malformed URL, and that exception leaves this
            // method.
            var hyperlink = new Hyperlink(legalRun) { NavigateUri = new Uri(url) };
            // Outside a navigation host a Hyperlink does not open its URI by itself, so this
            // handler opens it.
            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            inlineCollection.Add(hyperlink);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                IAnalyticsApi analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                // Family mode is tagged "family"; every other mode, Enterprise included, is tagged
                // "enterprise".
                if (applicationSettings.LicenseMode.Equals(LicenseMode.Family))
                {
                    analyticsApi.PublishButtonEvent("Buy now - family");
                }
                else
                {
                    analyticsApi.PublishButtonEvent("Buy now - enterprise");
                }

                // The URL opens later through BeginInvoke, falling back to the family buy URL when
                // the event has no Uri.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    HyperlinkUtils.ExecuteHyperlink(e.Uri != null ? e.Uri.AbsoluteUri : applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl);
                }));

                // After queueing the URL, the shell is asked to activate or upgrade; any exception
                // in this handler is caught and ignored.
                IShellView shellView = ServiceLocator.Current.GetInstance<IShellView>();
                shellView.ActivateOrUpgrade();
            }
            catch (Exception)
            {
            }
        }
    }
}
