/*
 * Code-behind for the photo list view. It keeps the injected services, exposes the view model
 * through DataContext and the grid through ListViewDataGrid, and propagates checkbox state from
 * DcmiFolder rows down to their Dcmis. A license block shows counts that SetLicenseTextVariables
 * stores; callers set those counts first, then call SetLicenseText to build the text and
 * SetVisibilityLicenseText to show it. In FamilyEvaluation mode, IsPhotoDisplayAllowed blocks
 * full-size display and can start the buy flow. Purchase links are opened through
 * Dispatcher.BeginInvoke, so they run on the UI thread after the current handler returns.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.DcmiModule.Models;
using IPhoneRecovery.Infrastructure;
using IPhoneRecovery.Infrastructure.Controls;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models.Dashlane;
using IPhoneRecovery.Util;
using IPhoneRecovery.Models;
 
namespace IPhoneRecovery.DcmiModule.DcmiList
{
    public partial class PhotosListView : IPhotosListView
    {
        /// <summary>
        /// Counts shown in the license block. They stay zero until SetLicenseTextVariables is
        /// called, and SetLicenseText formats them exactly as stored.
        /// </summary>
        private int displayedDeleted;
        private int totalDeleted;
        private int displayedExisting;
        private int totalExisting;

        /// <summary>
        /// License mode and purchase URLs are read from applicationSettings and
        /// applicationConfigurationLoader on each use rather than cached here, so later changes to
        /// them are picked up.
        /// </summary>
        private ILoggerFacade logger;
        private IEventAggregator eventAggregator;
        private IPhoneRecovery.ApplicationSettings.Common.IApplicationCore applicationCore;
        private IPhoneRecovery.ApplicationSettings.Common.IApplicationSettings applicationSettings;
        private IPhoneRecovery.ApplicationSettings.Common.IApplicationConfigurationLoader applicationConfigurationLoader;
        private IRegionsService regionsService;
        private readonly IDeviceLicenseManagementService deviceLicenseManagementService;

        public PhotosListView(Microsoft.Practices.Composite.Events.IEventAggregator eventAggregator,
            Microsoft.Practices.Composite.Logging.ILoggerFacade logger,
            IPhoneRecovery.ApplicationSettings.Common.IApplicationCore applicationCore,
            IPhoneRecovery.ApplicationSettings.Common.IApplicationSettings applicationSettings,
            IPhoneRecovery.ApplicationSettings.Common.IApplicationConfigurationLoader applicationConfigurationLoader,
            IRegionsService regionsService,
            IDeviceLicenseManagementService deviceLicenseManagementService)
        {
            InitializeComponent();

            this.eventAggregator = eventAggregator;
            this.logger = logger;
            this.applicationCore = applicationCore;
            this.applicationSettings = applicationSettings;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.regionsService = regionsService;
            this.deviceLicenseManagementService = deviceLicenseManagementService;

            // The FindResource lookups below read their message texts and format strings by key
            // from this view's Resources, which are handed to LanguagesManager here.
            LanguagesManager.SetLanguageDictionary(this.Resources);
        }

        /// <summary>
        /// The view model is the DataContext itself, so bindings and this property share one
        /// object. The getter yields null when the DataContext is not an IPhotosListViewModel.
        /// </summary>
        public IPhotosListViewModel Model
        {
            get { return DataContext as IPhotosListViewModel; }
            set { DataContext = value; }
        }
        /// <summary>
        /// Returns false in FamilyEvaluation mode whatever the user answers; answering Yes only
        /// adds the buy flow. Every other license mode returns true with no prompt.
        /// </summary>
        private bool IsPhotoDisplayAllowed()
        {


            if (applicationSettings.LicenseMode == LicenseMode.FamilyEvaluation)
            {
                var result = MessageBox.Show((string)FindResource("PhotosListViewFullSizeNotAllowedBoxText"), (string)FindResource("PhotosListViewFullSizeNotAllowedBoxTitle"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    BuyProduct();
                }

                return false;
            }
            return true;
        }
        /// <summary>
        /// The try covers only queuing the action. An exception thrown later inside
        /// ExecuteHyperlink is raised on the dispatcher, not in this catch.
        /// </summary>
        private void BuyProduct()
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl);
                }));
            }
            catch (Exception ex)
            {
                logger.Log(ex.ToString(), Category.Exception, Priority.High);
            }
        }
        public void Export(ExportTabEvent exportTabEvent, ref BackgroundWorker worker)
        {
        }

        private void PhotosDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clears the folder flag and each Dcmi flag for every DcmiFolder among the grid items.
        /// OfType skips items of other types, and ToList iterates over a copied list.
        /// </summary>
        public void UncheckAll()
        {
            foreach (var folder in ((PhotosDataGrid).Items.OfType<DcmiFolder>().ToList()))
            {
                folder.IsChecked = false;
                foreach (var dcmi in folder.Dcmis)
                {
                    dcmi.IsChecked = false;
                }
            }


        }

        /// <summary>
        /// Header checkbox handler. IsChecked true checks every folder and Dcmi; false or null
        /// (indeterminate) falls to the else branch and clears them all, just as UncheckAll does.
        /// </summary>
        private void UpCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                if (((CheckBox)sender).IsChecked == true)
                {
                    foreach (var folder in ((PhotosDataGrid).Items.OfType<DcmiFolder>().ToList()))
                    {
                        folder.IsChecked = true;
                        foreach (var dcmi in folder.Dcmis)
                        {
                            dcmi.IsChecked = true;
                        }
                    }
                }
                else
                {
                    foreach (var folder in ((PhotosDataGrid).Items.OfType<DcmiFolder>().ToList()))
                    {
                        folder.IsChecked = false;
                        foreach (var dcmi in folder.Dcmis)
                        {
                            dcmi.IsChecked = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Wired to both events of a row checkbox. It acts on the folder bound to that row and copies
        /// that folder's state down to each of its Dcmis.
        /// </summary>
        private void UpCheckboxContact_Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                // The row's DataContext is its folder; a checkbox bound to anything else is
                // ignored.
                var folder = ((CheckBox)sender).DataContext as DcmiFolder;
                if (folder == null)
                {
                    return;
                }
                // A null (indeterminate) state fails this test, so the folder and its Dcmis are
                // cleared.
                if (((CheckBox)sender).IsChecked == true)
                {
                    folder.IsChecked = true;
                    foreach (var dcmi in folder.Dcmis)
                    {
                        dcmi.IsChecked = true;
                    }
                }
                else
                {
                    folder.IsChecked = false;
                    foreach (var dcmi in folder.Dcmis)
                    {
                        dcmi.IsChecked = false;
                    }
                }
            }
        }
        /// <summary>
        /// Hands the grid control to callers that work with the list outside this view.
        /// </summary>
        public Microsoft.Windows.Controls.DataGrid ListViewDataGrid()
        {
            return PhotosDataGrid;
        }

        /// <summary>
        /// Save values to determine text in license block
        /// </summary>
        public void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting)
        {
            // Only stores the numbers; the displayed text changes only when SetLicenseText runs
            // again.
            this.displayedDeleted = displayedDeleted;
            this.totalDeleted = totalDeleted;
            this.displayedExisting = displayedExisting;
            this.totalExisting = totalExisting;
        }


        /// <summary>
        /// Check if license text is visible
        /// </summary>
        public bool IsLicenseTextVisible()
        {
            // Only Visible counts. Hidden, which SetVisibilityLicenseText(false) sets, and
            // Collapsed both return false.
            if (LicenseTextBlockBorder.Visibility == Visibility.Visible)
            {
                return true;
            }
            return false;
        }


        public void SetVisibilityLicenseText(bool isVisible)
        {
            if (isVisible)
            {
                LicenseTextBlockBorder.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the block's space reserved in the layout.
                LicenseTextBlockBorder.Visibility = Visibility.Hidden;
            }
        }


        public void SetLicenseText(bool isDeletedOnly)
        {
            var inlines = LicenseTextBlock.Inlines;

            //clear TextBlock content before any operations
            inlines.Clear();

            // Example: with 5 of 20 deleted items shown and isDeletedOnly true, the format gets 5
            // and 20. Otherwise all four counts are passed in the order displayedDeleted,
            // totalDeleted, displayedExisting, totalExisting.
            if (isDeletedOnly)
            {
                inlines.Add(new Run(string.Format((string)FindResource("PhotosListViewShowingXYDeletedItems"), displayedDeleted, totalDeleted)));
            }
            else
            {
                inlines.Add(new Run(string.Format((string)FindResource("PhotosListViewShowingXYDeletedItemsAndXYExistingItems"), displayedDeleted, totalDeleted, displayedExisting, totalExisting)));
            }


            inlines.Add(new LineBreak());

            // Defaults to the family upgrade message and FamBuyUrl; only TrialEnterprise swaps
            // both for the enterprise message and discounted URL.
            var licenseMessage = (string)FindResource("PhotosListViewPleaseUpgradeToFullVersion");

            string url = applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl;

            if (applicationSettings.LicenseMode == LicenseMode.TrialEnterprise)
            {
                licenseMessage = (string)FindResource("PhotosListViewPleaseUpgradeToEnterpriseVersion");
                url = applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl;
            }

            var run = new Run(licenseMessage);
            // new Uri throws if the configured URL is not an absolute URI. The text lines above
            // are already added, but no link is.
            var hyperlink = new Hyperlink(run) { NavigateUri = new Uri(url) };
            // Each call builds a new Hyperlink with its own subscription; the earlier ones go away
            // with the cleared inlines.
            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            inlines.Add(hyperlink);
        }

        /// <summary>
        /// Publishes an analytics button event whose name depends on license mode: FamilyEvaluation
        /// gets the family name, any other mode the enterprise name. It then queues opening
        /// FamBuyUrl and calls the shell. Any exception in these steps is caught and ignored.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                IAnalyticsApi analyticsAPI = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                if (applicationSettings.LicenseMode == LicenseMode.FamilyEvaluation)
                {
                    analyticsAPI.PublishButtonEvent("Buy now - family");
                }
                else
                {
                    analyticsAPI.PublishButtonEvent("Buy now - enterprise");
                }

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl);
                }));

                // ActivateOrUpgrade runs right away in this handler, before the queued hyperlink
                // action executes.
                IShellView shell = ServiceLocator.Current.GetInstance<IShellView>();
                shell.ActivateOrUpgrade();
            }
            catch (Exception)
            {
            }
        }
    }
}
