/*
 * Builds the Internet history navigation button and links it to the history list view. The
 * constructor loads four state images whose file names start with the configured registry subkey,
 * creates the button through BaseButtonView, and subscribes to HomePageItemSelectedEvent on the UI
 * thread. A click does not select the button directly. It publishes that event with the module
 * title, and the handler then either selects this button and shows the history list in the shell
 * region, or drops the selection when another module is chosen. The enable and disable methods
 * switch the button's state and swap its tooltip, taken from the localized resources.
 */
namespace IPhoneRecovery.InternetHistoryModule.InternetHistoryButton
{
    using System;
    using System.Windows.Media.Imaging;
    using System.Windows.Resources;
    using IPhoneRecovery.ApplicationSettings.Common;
    using IPhoneRecovery.InternetHistoryModule.InternetHistoryList;
    using IPhoneRecovery.Infrastructure.Behaviours;
    using IPhoneRecovery.Infrastructure.Events;
    using Microsoft.Practices.Composite.Events;
    using Microsoft.Practices.Composite.Logging;
    using Microsoft.Practices.ServiceLocation;
    using IPhoneRecovery.Models;
    using IPhoneRecovery.InternetHistoryModule.Properties;
    using Microsoft.Practices.Composite.Presentation.Events;
    using Microsoft.Practices.Composite.Regions;
    using System.Windows;
    using System.Windows.Controls;

    public partial class InternetHistoryButtonView : UserControl, IInternetHistoryButtonView, IButtonView
    {
        private readonly BaseButtonView baseButtonView;
        private readonly IEventAggregator eventAggregator;        
        private readonly IRegionManager regionManager;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IChangeSkinManager changeSkinManager;
        private IServiceLocator serviceLocator;
        private Button button;

        public InternetHistoryButtonView(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader, IRegionManager regionManager, IApplicationSettings applicationSettings, IChangeSkinManager changeSkinManager, IServiceLocator serviceLocator)
        {
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.applicationSettings = applicationSettings;
            this.eventAggregator = eventAggregator;
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;

            baseButtonView = new BaseButtonView();

            // The subkey is the prefix of every image file name, so each configured variant reads
            // its own image set from this assembly's Resources folder. For example, a subkey "X"
            // gives "X_safari-active.png" for the selected state.
            string strRegistrySubKey = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;

            var macImageDefaultPath = "/IPhoneRecovery.InternetHistoryModule;component/Resources/" + strRegistrySubKey + "_safari-hover-current.png";
            var macImageSelectedPath = "/IPhoneRecovery.InternetHistoryModule;component/Resources/" + strRegistrySubKey + "_safari-active.png";
            var macImageHoverPath = "/IPhoneRecovery.InternetHistoryModule;component/Resources/" + strRegistrySubKey + "_safari-hover-current.png";
            var macImageDisabledPath = "/IPhoneRecovery.InternetHistoryModule;component/Resources/" + strRegistrySubKey + "_safari-disabled.png";

            // These are WPF pack-style relative URIs ("/Assembly;component/path"), so each image
            // is read from a resource compiled into the named assembly, not from disk.
            var imageDefaultUri = new BitmapImage(new Uri(macImageDefaultPath, UriKind.Relative));
            var imageSelectedUri = new BitmapImage(new Uri(macImageSelectedPath, UriKind.Relative));
            var imageHoverUri = new BitmapImage(new Uri(macImageHoverPath, UriKind.Relative));
            var imageDisabledUri = new BitmapImage(new Uri(macImageDisabledPath, UriKind.Relative));

            // The language dictionary has to be merged into Resources before FindResource runs on
            // the label key. FindResource throws when the key cannot be found.
            LanguagesManager.SetLanguageDictionary(this.Resources);
            this.button = baseButtonView.InitializeButtonImageComponent((string)this.FindResource("InternetHistoryButtonLabel"), imageDefaultUri, imageSelectedUri, imageHoverUri, imageDisabledUri, this.Resources["TransparentImageButton"] as Style);
            MainStackPanel.Children.Add(this.button);

            // With ThreadOption.UIThread the handler runs on the dispatcher thread, so it can
            // change the button and the regions even when the event is published from another
            // thread.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Subscribe(this.HomePageItemSelectedChanged, ThreadOption.UIThread);

            this.button.Click += this.ButtonOnClick;            
        }        

        /// <summary>
        /// Every handler subscribed to this event receives each selection. Comparing the module
        /// name with this module's title decides whether to activate or just clear this button's
        /// selected state.
        /// </summary>
        private void HomePageItemSelectedChanged(HomePageItemSelectedEvent homePageItemSelectedEvent)
        {
            if (homePageItemSelectedEvent.ModuleName.Equals(Properties.Resources.InternetHistoryTitle))
            {
                this.ActivateView();
            }
            else
            {
                if (baseButtonView.ButtonSelected)
                {
                    baseButtonView.DeSelectButton();
                }
            }
        }

        private void ActivateView()
        {
            // IApplicationCore keeps the one selected button. The previous one is deselected
            // before this button replaces it, so two buttons never show as selected through this
            // path.
            var applicationCore = ServiceLocator.Current.GetInstance<IApplicationCore>();
            if (applicationCore.SelectedButton != null)
            {
                applicationCore.SelectedButton.DeSelectButton();
            }

            baseButtonView.SelectButton();
            applicationCore.SelectedButton = this.baseButtonView;

            IRegion mainCenterContentRegion = regionManager.Regions["ModulesViewShellRegion"];

            var instanceInternetHistoryViewModel = ServiceLocator.Current.GetInstance<IInternetHistoryListViewModel>();
            IInternetHistoryListView instanceInternetHistoryView = instanceInternetHistoryViewModel.View;
            // The list view is registered under its interface type name the first time only. Later
            // activations find it by that name and reuse the same instance instead of adding it
            // again.
            if (mainCenterContentRegion.GetView(typeof(IInternetHistoryListView).ToString()) == null)
            {
                mainCenterContentRegion.Add(instanceInternetHistoryView, typeof(IInternetHistoryListView).ToString());
            }

            // After the view is activated, the core records it and its view model as the current
            // pair, so other code can reach the visible list.
            mainCenterContentRegion.Activate(instanceInternetHistoryView);
            applicationCore.ActivatedListViewModel = instanceInternetHistoryViewModel;
            applicationCore.ActivatedListView = instanceInternetHistoryView;
        }

        private void ActivateLicenseRegion()
        {
        }

        /// <summary>
        /// Clicking publishes the same event a home page selection uses, so both routes go through
        /// HomePageItemSelectedChanged, including this button's own subscription.
        /// </summary>
        private void ButtonOnClick(object sender, RoutedEventArgs e)
        {
            this.eventAggregator.GetEvent<HomePageItemSelectedEvent>().Publish(new HomePageItemSelectedEvent { ModuleName = Properties.Resources.InternetHistoryTitle });
        }

        /// <summary>
        /// This handler mirrors the selection from a tab change. It selects the button when the
        /// tab's item type is InternetHistoryListView, and otherwise deselects it only if it is
        /// currently selected.
        /// </summary>
        private void TabControlSelectedItemChanged(TabControlSelectedItemUpdateEvent obj)
        {
            if (obj.SelectedItemType == typeof(InternetHistoryListView))
            {
                this.baseButtonView.SelectButton();
            }
            else
            {
                if (this.baseButtonView.ButtonSelected)
                {
                    this.baseButtonView.DeSelectButton();
                }
            }
        }

        public IInternetHistoryButtonViewModel Model
        {
            // The model is whatever DataContext holds, cast with "as", so this returns null when
            // DataContext is empty or holds another type.
            get { return this.DataContext as IInternetHistoryButtonViewModel; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Runs after XAML initialization, when the named root control exists, and hands that
        /// control to the skin manager.
        /// </summary>
        private void InternetHistoryButtonView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddModuleButtonResource(InternetHistoryModuleButtonUserControl);
        }

        /// <summary>
        /// Both disable methods set IsEnabled to false and call BaseButtonView.DisableButton so its
        /// visual state stays in step. They differ only in the tooltip resource key.
        /// </summary>
        public void DisableButtonScanningData()
        {
            this.button.IsEnabled = false;
            this.button.ToolTip = (string)this.FindResource("InternetHistoryButtonTooltipScanningInternetHistoryData");
            this.baseButtonView.DisableButton();
        }

        public void DisableButtonNoData()
        {
            this.button.IsEnabled = false;
            this.button.ToolTip = (string)this.FindResource("InternetHistoryButtonTooltipNoInternetHistoryDataAvailable");
            this.baseButtonView.DisableButton();
        }

        /// <summary>
        /// Reverses either disable method: the button is enabled, BaseButtonView is told to match,
        /// and the tooltip changes to the data-available text.
        /// </summary>
        public void EnableButton()
        {
            this.button.IsEnabled = true;
            this.button.ToolTip = (string)this.FindResource("InternetHistoryButtonTooltipInternetHistoryDataAvailable");
            this.baseButtonView.EnableButton();
        }
    }
}
