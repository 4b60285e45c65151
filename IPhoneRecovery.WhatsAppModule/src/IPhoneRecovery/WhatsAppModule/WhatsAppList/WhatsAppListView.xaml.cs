/*
 * Shows WhatsApp conversations in a WPF list, exports their messages and shows the trial-license
 * notice. Export runs on a BackgroundWorker but reads the bound conversation list through the UI
 * dispatcher, then hands one message list to up to three writers. SetLicenseTextVariables stores
 * the shown and total counts, and SetLicenseText later formats them into localized text and adds a
 * purchase link. The link's target and wording depend on the license mode. Clicking the link
 * records an analytics event, queues opening the page and asks the shell view to activate or
 * upgrade.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Export;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Infrastructure.Views;
using IPhoneRecovery.Models;
using IPhoneRecovery.Models.Messages;
using IPhoneRecovery.Util;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.WhatsAppModule.WhatsAppList
{
    public partial class WhatsAppListView : IWhatsAppListView, IListView
    {
        /// <summary>
        /// Counts for the license text. They are zero until SetLicenseTextVariables runs, so
        /// SetLicenseText should be called after it.
        /// </summary>
        private int displayedDeleted;
        private int totalDeleted;
        private int displayedExisting;
        private int totalExisting;

        private IRegionsService regionsService;

        private IApplicationSettings applicationSettings;

        private IApplicationConfigurationLoader applicationConfigurationLoader;

        public WhatsAppListView(IRegionsService regionsService, IApplicationSettings applicationSettings, IApplicationConfigurationLoader applicationConfigurationLoader)
        {
            InitializeComponent();

            this.regionsService = regionsService;

            this.applicationSettings = applicationSettings;

            this.applicationConfigurationLoader = applicationConfigurationLoader;

            // Puts the localized strings into this view's Resources. SetLicenseText looks them up
            // by key with FindResource, which throws if a key is missing.
            LanguagesManager.SetLanguageDictionary(Resources);
        }

        public IWhatsAppListViewModel Model
        {
            // Any DataContext of another type reads as null here. Export and UncheckAll both
            // dereference Model, so the view model must be set first.
            get { return DataContext as IWhatsAppListViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Writes the messages shown to the user (hidden trial messages stay out) into a
        /// "WhatsApp" folder; only ticked ones, or those of ticked conversations, when asked.
        /// </summary>
        public void Export(ExportTabEvent exportTabEvent, ref BackgroundWorker worker)
        {
            try
            {
                // Each export event names the tab it is for, and an event for any other tab writes
                // nothing here.
                if (exportTabEvent.TabItemType == typeof(WhatsAppListView))
                {
                    string dir = System.IO.Path.Combine(exportTabEvent.ExportDirectoryFullName, "WhatsApp");
                    // CreateDirectory also returns normally when the folder already exists, so a
                    // repeated export writes into the same WhatsApp folder.
                    System.IO.DirectoryInfo exportDirInfo = System.IO.Directory.CreateDirectory(dir);
                    if (exportDirInfo.Exists)
                    {
                        List<WhatsAppMessage> messages = null;

                        // The contacts and their check flags are bound UI state, so the list is
                        // built on the UI dispatcher. Invoke waits until it is done, so messages
                        // is filled before the writers below run.
                        regionsService.CurrentDispatcher.Invoke(new Action(() =>
                            {
                                // A message is kept when it is visible and, if OnlyTicked is set,
                                // when it or its conversation is ticked. For example, a ticked
                                // conversation exports all its visible messages even if none of
                                // them is ticked on its own.
                                messages = Model.ConversationContacts
                                    .SelectMany(c => c.WhatsAppMessages.Where(m => m.IsVisible && (!exportTabEvent.OnlyTicked || c.IsChecked || m.IsChecked)))
                                    .ToList();
                            }));

                        // ExportType.All matches all three checks, so XML, Excel and CSV are
                        // written one after another from the same list under the base name
                        // WhatsApp.
                        if (exportTabEvent.ExportType.Equals(ExportType.Xml)
                            || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            ExportUtils<WhatsAppMessage.WhatsAppMessagesContainer>.ExportToXml(exportDirInfo.FullName, "WhatsApp", new WhatsAppMessage.WhatsAppMessagesContainer { Items = messages });
                        }

                        if (exportTabEvent.ExportType.Equals(ExportType.Excel)
                            || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            ExportUtils<WhatsAppMessage>.ExportToExcel(exportDirInfo.FullName, "WhatsApp", messages, exportTabEvent.OpenExcel);
                        }

                        if (exportTabEvent.ExportType.Equals(ExportType.Csv)
                            || exportTabEvent.ExportType.Equals(ExportType.All))
                        {
                            ExportUtils<WhatsAppMessage>.ExportToCsv(exportDirInfo.FullName, "WhatsApp", messages);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void UncheckAll()
        {
            foreach (WhatsAppContact conversationContact in Model.ConversationContacts)
            {
                conversationContact.IsChecked = false;
                // Both conversation and message ticks are cleared, because Export's OnlyTicked
                // filter counts either one as a selection.
                conversationContact.WhatsAppMessages.ToList().ForEach(x => x.IsChecked = false);
            }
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
            return LicenseTextBlock.Visibility.Equals(Visibility.Visible);
        }

        public void SetVisibilityLicenseText(bool isVisible)
        {
            // Collapsed rather than Hidden, so the switched-off notice takes no room in the
            // layout.
            LicenseTextBlock.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetLicenseText(bool isDeletedOnly)
        {
            // The inlines are cleared first, so each call replaces the text instead of appending
            // to it.
            var stack = LicenseTextBlock.Inlines;
            stack.Clear();
            // The deleted-only format gets two arguments, displayedDeleted and totalDeleted. The
            // other format gets four, in the order shown-deleted, total-deleted, shown-existing,
            // total-existing; for example 5, 20, 3, 40.
            if (isDeletedOnly)
            {
                stack.Add(new Run(string.Format(this.FindResource("WhatsAppListViewShowingXYDeletedItems").ToString(),
                    displayedDeleted, totalDeleted)));
            }
            else
            {
                stack.Add(new Run(string.Format(this.FindResource("WhatsAppListViewShowingXYDeletedItemsAndXYExistingItems").ToString(),
                    displayedDeleted, totalDeleted, displayedExisting, totalExisting)));
            }
            stack.Add(new LineBreak());

            // The family phrase and buy URL are the default. Enterprise license mode replaces both
            // of them.
            string phrase = this.FindResource("WhatsAppListViewPleaseUpgradeToFullVersion").ToString();
            string url = applicationConfigurationLoader.getApplicationConfiguration().FamBuyUrl;

            if (applicationSettings.LicenseMode.Equals(ApplicationSettings.Licence.LicenseMode.Enterprise))
            {
                phrase = this.FindResource("WhatsAppListViewPleaseUpgradeToEnterpriseVersion").ToString();
                url = applicationConfigurationLoader.getApplicationConfiguration().EntDiscountedBuyUrl;
            }

            // new Uri throws when the configured URL is null, relative or malformed.
            var hyperlink = new Hyperlink(new Run(phrase))
            {
                NavigateUri = new Uri(url)
            };
            // A Hyperlink outside a navigation host does not open NavigateUri by itself, so this
            // handler opens it.
            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            stack.Add(hyperlink);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                var analyticsApi = ServiceLocator.Current.GetInstance<IAnalyticsApi>();
                // Every mode other than Family is reported as an enterprise click.
                if (applicationSettings.LicenseMode.Equals(ApplicationSettings.Licence.LicenseMode.Family))
                    analyticsApi.PublishButtonEvent("Buy now - family");
                else
                    analyticsApi.PublishButtonEvent("Buy now - enterprise");
                // BeginInvoke queues the opening of the page, so it runs after this handler
                // returns, which is after ActivateOrUpgrade below.
                this.Dispatcher.BeginInvoke(new Action(() => HyperlinkUtils.ExecuteHyperlink(e.Uri.AbsoluteUri)));

                ServiceLocator.Current.GetInstance<IShellView>().ActivateOrUpgrade();
            }
            catch (Exception)
            {
            }
        }
    }
}
