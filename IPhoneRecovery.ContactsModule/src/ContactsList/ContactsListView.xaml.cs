/*
 * Backs a contacts grid: it exposes the grid and its view model, sets row check marks, keeps
 * search text from search events, writes the listed contacts to disk in several formats and builds
 * a trial notice under the header. Export is handed a BackgroundWorker and copies the contact list
 * through the UI dispatcher before it writes any file. The four count fields are shared state:
 * SetLicenseTextVariables fills them and SetLicenseText reads them. The notice's hyperlink sends
 * clicks to Hyperlink_RequestNavigate, which records the click, queues opening the URL and asks
 * the shell for its activate-or-upgrade step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Licence;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using IPhoneRecovery.Infrastructure;
using IPhoneRecovery.Infrastructure.Controls;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models.Contacts;
using IPhoneRecovery.Infrastructure.Export;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.Util;
using IPhoneRecovery.Infrastructure.Models;
using Microsoft.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Win32;

namespace IPhoneRecovery.ContactsModule.ContactsList
{
    /// <summary>
    /// Interaction logic for ContactsListView.xaml
    /// </summary>
    public partial class ContactsListView : UserControl, IContactsListView, IListView
    {
        #region public variables
        public CustomFilterType CustomFilterType { get; set; }
        #endregion

        #region private variables
        private string CustomSortTypeString { get; set; }
        #endregion
        #region public variables
        /// <summary>
        /// Starts as an empty string, and SearchTextOnView never assigns null to it, so readers do
        /// not have to check for null.
        /// </summary>
        public string SearchText = string.Empty;
        #endregion

        #region variables used for displaying Text Under Header
        /// <summary>
        /// These four counts start at zero and change only through SetLicenseTextVariables;
        /// SetLicenseText formats them into the notice.
        /// </summary>
        private int displayedDeleted;
        private int totalDeleted;
        private int displayedExisting;
        private int totalExisting;
        #endregion


        private readonly ILoggerFacade logger;
        private readonly IApplicationCore applicationCore;
        private readonly IApplicationSettings applicationSettings;
        private readonly IRegionsService regionsService;
        private readonly IApplicationConfigurationLoader applicationConfigurationLoader;

        private readonly IContactsService contactsService;
        private readonly IBackgroundAsyncOperation backgroundAsyncOperation;

 
        public ContactsListView(IEventAggregator eventAggregator, IApplicationCore applicationCore, IApplicationSettings applicationSettings, IContactsService contactsService,
            IRegionsService regionsService, IApplicationConfigurationLoader applicationConfigurationLoader)
        {

            InitializeComponent();


      

    
          
            this.applicationCore = applicationCore;
            this.applicationSettings = applicationSettings;
            this.contactsService = contactsService;
            this.regionsService = regionsService;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            // This control's own resource dictionary is passed here, and the FindResource calls in
            // SetLicenseText start their lookups from that same dictionary.
            LanguagesManager.SetLanguageDictionary(this.Resources);
          
        }

        /// <summary>
        /// The view model lives in DataContext, so the getter returns null when DataContext holds
        /// anything else; Export reads ViewModel.Contacts and so needs a view model to be set
        /// first.
        /// </summary>
        public IContactsListViewModel ViewModel
        {
            get { return DataContext as IContactsListViewModel; }
            set { DataContext = value; }
        }


        /// <summary>
        /// Writes the current grid contents to a "Contacts" subfolder in each requested format;
        /// ExportType.All runs every branch.
        /// </summary>
        public  void Export(ExportTabEvent exportTabEvent, ref System.ComponentModel.BackgroundWorker worker)
        {
            try
            {
                // Export events for any other tab type fall through this check, so nothing is
                // created or written for them.
                if (exportTabEvent.TabItemType == (typeof(ContactsListView)))
                {
                    // For example, an ExportDirectoryFullName of D:\Out gives D:\Out\Contacts, and
                    // every format below writes into that folder.
                    String directoryPath = System.IO.Path.Combine(exportTabEvent.ExportDirectoryFullName, "Contacts");

                   
                        // CreateDirectory returns the folder unchanged when it already exists, so
                        // a repeated export writes into the same folder; an invalid path throws
                        // and leaves Export at once.
                        DirectoryInfo myDir = System.IO.Directory.CreateDirectory((directoryPath));
                        if (myDir.Exists)
                        {

                            // Invoke waits for the UI thread to finish, so contacts is filled
                            // before any format branch below reads it.
                            List<Contact> contacts = null;
                            // The grid collection belongs to the UI thread, so the list is copied
                            // there before the worker thread reads it.
                            regionsService.CurrentDispatcher.Invoke((Action)(() =>
                          {
                              contacts = ViewModel.Contacts.ToList();
                          }));

                            // The four format checks are separate ifs, not else-ifs, so
                            // ExportType.All writes VCF, then XML, then Excel, then CSV, and each
                            // branch filters the ticked rows again on its own.
                            if (exportTabEvent.ExportType.Equals(ExportType.Vcf) || exportTabEvent.ExportType.Equals(ExportType.All))
                            {
                                var contactsContainer = new ContactsContainer();
                                // OnlyTicked exports just the checked rows; an empty selection
                                // still produces the export call with an empty list.
                                if (exportTabEvent.OnlyTicked)
                                {
                                    // FindAll builds a new list, while the unticked path passes
                                    // the copied snapshot itself.
                                    contactsContainer.Items = contacts.FindAll(c => c.IsChecked);
                                }
                                else
                                {
                                    contactsContainer.Items = contacts;
                                }
                                VcfContactExport.ExportToFile(myDir.FullName,contactsContainer);

                            }


                            if (exportTabEvent.ExportType.Equals(ExportType.Xml) || exportTabEvent.ExportType.Equals(ExportType.All))
                            {
                                var contactsContainer = new ContactsContainer();
                                if (exportTabEvent.OnlyTicked)
                                {
                                    contactsContainer.Items = contacts.FindAll(c => c.IsChecked);
                                }
                                else
                                {
                                    contactsContainer.Items = contacts;
                                }
                                // XML, Excel and CSV each get the base name "Contacts", while the
                                // VCF call above receives only the folder.
                                ExportUtils<ContactsContainer >.ExportToXml(myDir.FullName, "Contacts", contactsContainer);
                            }

                            if (exportTabEvent.ExportType.Equals(ExportType.Excel) || exportTabEvent.ExportType.Equals(ExportType.All))
                            {
                                if (exportTabEvent.OnlyTicked)
                                {
                                    // Only the Excel export receives the OpenExcel flag; the other
                                    // formats never open anything after writing.
                                    ExportUtils<Contact>.ExportToExcel(myDir.FullName, "Contacts", contacts.FindAll(c => c.IsChecked),exportTabEvent.OpenExcel);
                                }
                                else
                                {
                                    ExportUtils<Contact>.ExportToExcel(myDir.FullName, "Contacts", contacts,exportTabEvent.OpenExcel);
                                }

                            }
                            if (exportTabEvent.ExportType.Equals(ExportType.Csv) || exportTabEvent.ExportType.Equals(ExportType.All))
                            {
                                if (exportTabEvent.OnlyTicked)
                                {
                                    ExportUtils<Contact>.ExportToCsv(myDir.FullName, "Contacts", contacts.FindAll(c => c.IsChecked));
                                }
                                else
                                {
                                    ExportUtils<Contact>.ExportToCsv(myDir.FullName, "Contacts", contacts);
                                }

                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                // An exception from any branch reaches the caller, and files written by earlier
                // branches stay on disk.
                throw;
            }
        }

        public void UncheckAll()
        {
            // ToList snapshots the items so setting IsChecked cannot disturb the enumeration.
            ContactsDataGrid.Items.OfType <Contact>().ToList().ForEach((x) => { x.IsChecked = false; });
        
        }
        /// <summary>
        /// Handles both Checked and Unchecked on the header box, setting every row to the header's
        /// new state.
        /// </summary>
        private void UpCheckbox_Checked(Object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                // IsChecked is a nullable bool, so an indeterminate header state (null) clears
                // every row, just as an unchecked one does.
                if (((CheckBox)sender).IsChecked == true)
                {
                    ContactsDataGrid.Items.OfType<Contact>().ToList().ForEach((x) => { x.IsChecked = true; });
                }
                else
                {
                    ContactsDataGrid.Items.OfType<Contact>().ToList().ForEach((x) => { x.IsChecked = false; });
                }

            }


            //HERE I TICK THEM IN THE MODEL
        }

        private void SearchTextOnView(SearchTextEvent searchTextEvent)
        {
            // Only events for this tab with non-null text are kept; an empty string still passes
            // and clears the stored search text.
            if (searchTextEvent.TabItemType == typeof(ContactsListView) && searchTextEvent.Text != null)
            {
                SearchText = searchTextEvent.Text;
            }
        }


        #region SetLicence Text Methods
        /// <summary>
        /// Stores the counts used by SetLicenseText; call this first or the text shows the previous
        /// or zero counts.
        /// </summary>
        public void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting)
        {
            this.displayedDeleted = displayedDeleted;
            this.totalDeleted = totalDeleted;
            this.displayedExisting = displayedExisting;
            this.totalExisting = totalExisting;
        }
        public Microsoft.Windows.Controls.DataGrid ListViewDataGrid()
        {
            return ContactsDataGrid;
        }
        public bool IsLicenseTextVisible()
        {
            // Only Visible counts, so a Collapsed or Hidden text block both report false.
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
                // Hidden keeps the text block's layout space, so the grid does not move when the
                // notice is switched off.
                LicenseTextBlock.Visibility = Visibility.Hidden;
            }


        }
        /// <summary>
        /// Rebuilds the trial notice: a count line, a line break, then an upgrade link. Ent mode
        /// swaps in the enterprise text and discounted URL.
        /// </summary>
        public void SetLicenseText(bool isDeletedOnly)
        {

            InlineCollection listViewTextInlines = LicenseTextBlock.Inlines;
            // The inlines are cleared first so a repeated call replaces the notice rather than
            // appending a second copy.
            listViewTextInlines.Clear();


            if (isDeletedOnly)
            {
                // The resource string must hold {0} and {1} placeholders for displayed and total
                // deleted counts.
                listViewTextInlines.Add(new Run(string.Format((string)this.FindResource("ContactsListViewShowingXYDeletedItems"), displayedDeleted, totalDeleted)));

            }
            else
            {
                // This resource must hold four placeholders: deleted shown, deleted total,
                // existing shown, existing total.
                listViewTextInlines.Add(new Run(string.Format((string)this.FindResource("ContactsListViewShowingXYDeletedItemsAndXYExistingItems"), displayedDeleted, totalDeleted, displayedExisting, totalExisting)));
            }

            listViewTextInlines.Add(new LineBreak());




            // The family text and URL are the defaults; only LicenseMode.Ent replaces both, so
            // every other mode shows the family link.
            string urlHyper = (string)this.FindResource("ContactsListViewPleaseUpgradeToFullVersion");
            string actualUrlHyper = applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl;
            if (applicationSettings.LicenseMode.Equals(LicenseMode.Ent))
            {
                urlHyper = (string)this.FindResource("ContactsListViewPleaseUpgradeToEnterpriseVersion");
                actualUrlHyper = applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl;
            }


            Run roomUrlRun = new Run(urlHyper);
            // new Uri throws if the configured URL is not absolute.
            Hyperlink tagHyperlink = new Hyperlink(roomUrlRun) { NavigateUri = new Uri(actualUrlHyper) };

            // Each rebuild creates a new Hyperlink with its own handler, and the old one goes away
            // with the cleared inlines.
            tagHyperlink.RequestNavigate += Hyperlink_RequestNavigate;

            listViewTextInlines.Add(tagHyperlink);
        }
        /// <summary>
        /// Logs a buy event by license mode, opens the link's URL, then shows the activate-or-upgrade
        /// dialog.
        /// </summary>
        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Any exception stops the handler without reaching the UI, and the steps after the
            // failing one are skipped: a failed analytics lookup means no link opens and no dialog
            // appears.
            try
            {
                // The analytics service is looked up from the service locator on every click
                // instead of being injected through the constructor.
                IAnalyticsApi analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                // Only Fam is logged as family, and every other license mode is logged as
                // enterprise, unlike SetLicenseText, which tests for Ent.
                if (applicationSettings.LicenseMode.Equals(LicenseMode.Fam))
                {
                    analyticsApi.PublishButtonEvent("Buy now - family");
                }
                else
                {
                    analyticsApi.PublishButtonEvent("Buy now - enterprise");
                }


                // Opening the link is queued on the dispatcher so it runs after this navigation
                // event returns.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // When the event carries no Uri, the family buy URL is opened, even in
                    // enterprise mode.
                    IPhoneRecovery.Util.HyperlinkUtils.ExecuteHyperlink(e.Uri != null ? e.Uri.AbsoluteUri : applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl);
                }));


                // ActivateOrUpgrade is called before the queued link-opening action gets its turn
                // on the dispatcher.
                IShellView shellViewToActivateOrUpgrade = ServiceLocator.Current.GetInstance<IShellView>();
                shellViewToActivateOrUpgrade.ActivateOrUpgrade();
            }
            catch (Exception ex)
            {

            }

        }




















        #endregion

    }
}
