/*
 * Code-behind for the search box that filters whichever list view is active in the application
 * core. Each text change builds a filter string from that list's toggle state and the typed text,
 * then assigns it to the list's Filter. Search applies the current text again on request.
 */
using System.Windows;
using System.Windows.Controls;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Views;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.Infrastructure.ViewModels;
using System.Windows.Threading;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Core.Views
{
    /// <summary>
    /// Interaction logic for SearchTextBoxControlView.xaml
    /// </summary>
    public partial class SearchTextBoxControlView : UserControl, ISearchTextBoxControlView
    {
        private ILoggerFacade logger;
        private IEventAggregator eventAggregator;
        private IModulesViewShellModel modulesViewShellModel;

        private IRegionManager regionManager;
        private IApplicationCore applicationCore;

        public SearchTextBoxControlView(
            ILoggerFacade logger,
            IEventAggregator eventAggregator,
            IModulesViewShellModel modulesViewShellModel,
            IRegionManager regionManager,
            IApplicationCore applicationCore)
        {
            this.InitializeComponent();
            this.logger = logger;
            this.eventAggregator = eventAggregator;
            this.modulesViewShellModel = modulesViewShellModel;
            this.regionManager = regionManager;
            this.applicationCore = applicationCore;
            // The language dictionary is set on Resources before the search label text is read
            // from it.
            IPhoneRecovery.ApplicationSettings.Common.LanguagesManager.SetLanguageDictionary(Resources);
            SearchTextBoxControlViewSearchText.Text = (string)FindResource("SearchTextBoxControlViewSearchText");
        }

        /// <summary>
        /// Search and display appropriate data.
        /// </summary>
        public void Search()
        {
            // The handler never reads the null event args, so this simply reapplies the current
            // text to whatever list is active now.
            SearchTextBox_TextChanged(SearchTextBox, null);
        }

        private void SearchTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // If the sender is not a TextBox, or no list is shown yet (the first module view is
            // shown when a scan starts), nothing changes.
            TextBox searchTextBox = sender as TextBox;
            if (searchTextBox != null && applicationCore.ActivatedListViewModel != null)
            {
                // IsNullOrEmpty treats whitespace as text, so a single space gives all+ followed
                // by that space rather than all.
                if (!string.IsNullOrEmpty(searchTextBox.Text))
                {

                    IListViewModel activatedListViewModel = applicationCore.ActivatedListViewModel;
                    // The toggle picks the scope prefix, and a plus sign joins it to the text.
                    // With the toggle on and the text john, the filter is deleted+john; with it
                    // off, it is all+john.
                    if (activatedListViewModel.IsToggleOn)
                    {
                        activatedListViewModel.Filter = "deleted+" + searchTextBox.Text;
                    }
                    else
                    {
                        activatedListViewModel.Filter = "all+" + searchTextBox.Text;
                    }
                }
                else
                {
                    // An empty box resets the filter to the scope alone, deleted or all, so
                    // clearing the text keeps the scope the toggle selects.
                    IListViewModel activatedListViewModel = applicationCore.ActivatedListViewModel;
                    if (activatedListViewModel.IsToggleOn)
                    {
                        activatedListViewModel.Filter = "deleted";
                    }
                    else
                    {
                        activatedListViewModel.Filter = "all";
                    }
                }
            }
        }
    }
}
