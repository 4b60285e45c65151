/*
 * Code-behind for a WPF user control that lists folders of videos in a data grid, with check boxes
 * for selecting folders and their videos, and a license banner that asks the user to upgrade. The
 * services arrive through the constructor and are kept in fields for the license checks, dialogs
 * and buy links. Selection state lives on the DcmiFolder and Dcmi items themselves, so the
 * checkbox handlers and UncheckAll walk the grid's folders and set IsChecked on each folder and on
 * every item inside it. The banner takes three calls: SetLicenseTextVariables stores the counts,
 * SetLicenseText formats them into the text block, and SetVisibilityLicenseText shows or collapses
 * its border.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.ApplicationSettings.Licence;
using IPhoneRecovery.DcmiModule.Models;
using IPhoneRecovery.Infrastructure.Common;
using IPhoneRecovery.Infrastructure.Controls;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Util;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.DcmiModule.DcmiList
{
        /// <summary>
        /// Interaction logic for VideosListView.xaml
        /// </summary>
        public partial class VideosListView : UserControl, IVideosListView
        {
                /// <summary>
                /// Counts for the license banner. They start at 0 and are read only by
                /// SetLicenseText, so SetLicenseTextVariables must run first for the banner to show
                /// current numbers.
                /// </summary>
                private int displayedDeleted;
                private int totalDeleted;
                private int displayedExisting;
                private int totalExisting;
                private ILoggerFacade logger;
                private IEventAggregator eventAggregator;
                private IApplicationCore applicationCore;
                private IApplicationSettings applicationSettings;
                private IApplicationConfigurationLoader applicationConfigurationLoader;
                private IRegionsService regionsService;
                private readonly IDeviceLicenseManagementService deviceLicenseManagementService;

                public VideosListView(IEventAggregator eventAggregator, ILoggerFacade logger, IApplicationCore applicationCore,
                        IApplicationSettings applicationSettings, IApplicationConfigurationLoader applicationConfigurationLoader, IRegionsService regionsService, IDeviceLicenseManagementService deviceLicenseManagementService)
                {
                        // Runs before anything else so that the named XAML elements, such as
                        // VideosDataGrid and LicenseTextBlock, exist before any other member uses
                        // them.
                        InitializeComponent();

                        this.eventAggregator = eventAggregator;
                        this.logger = logger;
                        this.applicationCore = applicationCore;
                        this.applicationSettings = applicationSettings;
                        this.applicationConfigurationLoader = applicationConfigurationLoader;
                        this.regionsService = regionsService;
                        this.deviceLicenseManagementService = deviceLicenseManagementService;

                        // The FindResource calls in this class look up their strings starting from
                        // this control's Resources, which is passed to LanguagesManager here.
                        LanguagesManager.SetLanguageDictionary(Resources);
                }

                public IVideosListViewModel Model
                {
                        // Returns null when the DataContext is not an IVideosListViewModel, for
                        // example before a model has been set.
                        get { return DataContext as IVideosListViewModel; }
                        set { DataContext = value; }
                }

                /// <summary>
                /// In Free license mode it shows a Yes/No dialog and returns false whatever the
                /// user answers; answering Yes also starts BuyProduct. Every other license mode
                /// returns true without a dialog.
                /// </summary>
                private bool IsPlayVideoAllowed()
                {
                        if (applicationSettings.LicenseMode.Equals(LicenseMode.Free))
                        {
                                var result =
                                        MessageBox.Show(
                                                (string) FindResource("VideosListViewFullSizeNotAllowedBoxText"),
                                                (string) FindResource("VideosListViewFullSizeNotAllowedBoxTitle"),
                                                MessageBoxButton.YesNo,
                                                MessageBoxImage.Question);
                                if (result == MessageBoxResult.Yes)
                                {
                                        BuyProduct();
                                }
                                return false;
                        }

                        return true;
                }

                public bool IsPhotoDisplayAllowed()
                {
                        return true;
                }

                private void BuyProduct()
                {
                        //Redirect to the family order page.
                        try
                        {
                                // BeginInvoke only queues the hyperlink call on the UI dispatcher.
                                // The catch therefore covers reading the dispatcher and queuing
                                // the call, while the delegate itself runs later.
                                Dispatcher.BeginInvoke(new Action(() => HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl)));
                        }
                        catch (Exception ex)
                        {
                                logger.Log(ex.ToString(), Category.Exception, Priority.High);
                        }
                }

                public void Export(ExportTabEvent exportTabEvent, ref BackgroundWorker worker)
                {
                }

                private void VideosDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
                {
                }

                private void UserControl_Initialized(object sender, EventArgs e)
                {
                }

                /// <summary>
                /// Uncheck all checkboxes
                /// </summary>
                public void UncheckAll()
                {
                        // OfType keeps only DcmiFolder rows and skips any other row type. ToList
                        // takes a snapshot, so the loop does not run over the live Items
                        // collection while it sets properties.
                        foreach (var dcmiFolder in VideosDataGrid.Items.OfType<DcmiFolder>().ToList())
                        {
                                //uncheck folder checkbox
                                dcmiFolder.IsChecked = false;
                                //uncheck all videos checkboxes
                                foreach (var dcmi in dcmiFolder.Dcmis)
                                {
                                        dcmi.IsChecked = false;
                                }
                        }
                }

                /// <summary>
                /// Handles the header checkbox that covers every folder in the grid. IsChecked is a
                /// nullable bool, so only true takes the check branch; false and the indeterminate
                /// null both clear every folder and every video in it.
                /// </summary>
                private void UpCheckbox_Checked(object sender, RoutedEventArgs e)
                {
                        if (sender != null)
                        {
                                if (((CheckBox) sender).IsChecked == true)
                                {
                                        // Sets the folder flag and each video's flag separately.
                                        // DcmiFolder.IsChecked only raises its own change
                                        // notification and does not reach its Dcmis.
                                        foreach (var dcmiFolder in VideosDataGrid.Items.OfType<DcmiFolder>().ToList())
                                        {
                                                //check folder checkbox
                                                dcmiFolder.IsChecked = true;
                                                //check all videos checkboxes
                                                foreach (var dcmi in dcmiFolder.Dcmis)
                                                {
                                                        dcmi.IsChecked = true;
                                                }
                                        }
                                }
                                else
                                {
                                        foreach (var dcmiFolder in VideosDataGrid.Items.OfType<DcmiFolder>().ToList())
                                        {
                                                //uncheck folder checkbox
                                                dcmiFolder.IsChecked = false;
                                                //uncheck all videos checkboxes
                                                foreach (var dcmi in dcmiFolder.Dcmis)
                                                {
                                                        dcmi.IsChecked = false;
                                                }
                                        }
                                }
                        }
                }

                /// <summary>
                /// Handles the checkbox above the video list, which only mirrors
                /// SelectedFolder.IsChecked through a OneWay binding. It acts on the folder bound
                /// to that checkbox, and does nothing while no folder is selected.
                /// </summary>
                private void UpCheckboxContact_Checked(object sender, RoutedEventArgs e)
                {
                        if (sender != null)
                        {
                                var folder = ((CheckBox) sender).DataContext as DcmiFolder;
                                if (folder == null)
                                {
                                        return;
                                }
                                // As in UpCheckbox_Checked, a null (indeterminate) IsChecked falls
                                // into the uncheck branch.
                                if (((CheckBox) sender).IsChecked == true)
                                {
                                        //check folder checkbox
                                        folder.IsChecked = true;
                                        //check all videos checkboxes
                                        foreach (var dcmi in folder.Dcmis)
                                        {
                                                dcmi.IsChecked = true;
                                        }
                                }
                                else
                                {
                                        //uncheck folder checkbox
                                        folder.IsChecked = false;
                                        //uncheck all videos checkboxes
                                        foreach (var dcmi in folder.Dcmis)
                                        {
                                                dcmi.IsChecked = false;
                                        }
                                }
                        }
                }

                #region ListView Implementation
                //ListView Data Grid
                public Microsoft.Windows.Controls.DataGrid ListViewDataGrid()
                {
                        // Hands out the WPF Toolkit grid itself, so callers can reach its items
                        // and selection directly.
                        return VideosDataGrid;
                }

                public void SetLicenseTextVariables(int displayedDeleted, int totalDeleted, int displayedExisting, int totalExisting)
                {
                        this.displayedDeleted = displayedDeleted;
                        this.totalDeleted = totalDeleted;
                        this.displayedExisting = displayedExisting;
                        this.totalExisting = totalExisting;
                }

                public bool IsLicenseTextVisible()
                {
                        // Only Visible counts as shown. Hidden and Collapsed both return false.
                        if (LicenseTextBlockBorder.Visibility.Equals(Visibility.Visible))
                        {
                                return true;
                        }
                        return false;
                }

                public void SetVisibilityLicenseText(bool isVisible)
                {
                        // Uses Collapsed rather than Hidden, so the hidden banner also gives up
                        // its space in the layout.
                        if (isVisible == true)
                        {
                                LicenseTextBlockBorder.Visibility = Visibility.Visible;
                        }
                        else
                        {
                                LicenseTextBlockBorder.Visibility = Visibility.Collapsed;
                        }
                }

                public void SetLicenseText(bool isDeletedOnly)
                {
                        var inlineCollection = LicenseTextBlock.Inlines;
                        // The inlines are cleared first, so each call replaces the banner text
                        // instead of adding to it.
                        inlineCollection.Clear();

                        if (isDeletedOnly)
                        {
                                // The counts fill the resource's format placeholders in order: {0}
                                // is displayedDeleted and {1} is totalDeleted. The other branch
                                // also fills {2} with displayedExisting and {3} with
                                // totalExisting.
                                inlineCollection.Add(new Run(String.Format((string)FindResource("VideosListViewShowingXYDeletedItems"), displayedDeleted, totalDeleted)));
                        }
                        else
                        {
                                inlineCollection.Add(new Run(String.Format((string)FindResource("VideosListViewShowingXYDeletedItemsAndXYExistingItems"), displayedDeleted, totalDeleted, displayedExisting, totalExisting)));
                        }
                        inlineCollection.Add(new LineBreak());

                        // The family upgrade text and family buy URL are the defaults. ForTrial
                        // mode switches both to the enterprise text and the discounted enterprise
                        // URL.
                        string upgradeText = (string)FindResource("VideosListViewPleaseUpgradeToFullVersion");
                        string buyUrl = applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl;
                        if (applicationSettings.LicenseMode.Equals(LicenseMode.ForTrial))
                        {
                                upgradeText = (string)FindResource("VideosListViewPleaseUpgradeToEnterpriseVersion");
                                buyUrl = applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl;
                        }

                        var upgradeTextRun = new Run(upgradeText);
                        // new Uri throws when the configured URL is null or is not a valid
                        // absolute URI. Nothing in this method catches that.
                        var buyLink = new Hyperlink(upgradeTextRun) { NavigateUri = new Uri(buyUrl) };
                        // A click does not open NavigateUri directly. It raises RequestNavigate,
                        // which Hyperlink_RequestNavigate handles.
                        buyLink.RequestNavigate += Hyperlink_RequestNavigate;
                        inlineCollection.Add(buyLink);
                }

                private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
                {
                        try
                        {
                                // The analytics label depends only on the license mode: Free
                                // reports the family event, and every other mode, ForTrial
                                // included, reports the enterprise event.
                                var analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                                if (applicationSettings.LicenseMode.Equals(LicenseMode.Free))
                                {
                                        analyticsApi.PublishButtonEvent("Buy now - family");
                                }
                                else
                                {
                                        analyticsApi.PublishButtonEvent("Buy now - enterprise");
                                }
                                // Opens the family buy URL from configuration on the dispatcher,
                                // then asks the shell view to activate or upgrade. Any exception
                                // thrown from the service lookup to this point ends up in the
                                // empty catch below.
                                Dispatcher.BeginInvoke(new Action(() => HyperlinkUtils.ExecuteHyperlink(applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl)));
                                var shellView = ServiceLocator.Current.GetInstance<IShellView>();
                                shellView.ActivateOrUpgrade();
                        }
                        catch (Exception)
                        {
                        }
                }
                #endregion
        }
}
