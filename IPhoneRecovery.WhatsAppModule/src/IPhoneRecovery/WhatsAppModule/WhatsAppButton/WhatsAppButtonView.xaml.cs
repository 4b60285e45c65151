/*
 * Provides the home-page button for the WhatsApp module and switches the main shell region to the
 * WhatsApp list when it is selected. The constructor builds an image button through
 * BaseButtonView, using resource images named after the configured registry subkey. It also
 * subscribes to HomePageItemSelectedEvent on the UI thread. A click only publishes that event with
 * the WhatsApp title. The handler then activates the list view when the name matches, and
 * deselects this button when another module is chosen, so selection follows the event rather than
 * the click itself. Callers toggle availability through the Enable and Disable methods, which also
 * set a matching tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Behaviours;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Models;
using IPhoneRecovery.WhatsAppModule.WhatsAppList;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;

namespace IPhoneRecovery.WhatsAppModule.WhatsAppButton
{
    public partial class WhatsAppButtonView : IWhatsAppButtonView, IButtonView
    {
        private readonly BaseButtonView baseButtonView;
        private readonly IEventAggregator eventAggregator;
        private IRegionManager regionManager;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IChangeSkinManager changeSkinManager;
        private IServiceLocator serviceLocator;
        private Button button;

        public WhatsAppButtonView(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader,
            IApplicationSettings applicationSettings, IChangeSkinManager changeSkinManager,IRegionManager regionManager,
            IServiceLocator serviceLocator)
        {
            // Stored before InitializeComponent; WhatsAppButtonView_OnInitialized reads it.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();
            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;

            baseButtonView = new BaseButtonView();
            // Image resource names start with the configured registry subkey. For a subkey X, the
            // disabled image resolves to X_whatsapp-disabled.png in this assembly's Resources
            // folder. The enabled and mouse-over states share one image.
            var subKey = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;
            var enabledImageSource =
              "/IPhoneRecovery.WhatsAppModule;component/Resources/" + subKey + "_whatsapp-hover-current.png";
            var activeImageSource = "/IPhoneRecovery.WhatsAppModule;component/Resources/" + subKey + "_whatsapp-active.png";
            var mouseOverImageSource = "/IPhoneRecovery.WhatsAppModule;component/Resources/" + subKey + "_whatsapp-hover-current.png";
            var disabledImageSource = "/IPhoneRecovery.WhatsAppModule;component/Resources/" + subKey + "_whatsapp-disabled.png";

            BitmapImage enabledCorrectImage =
                new BitmapImage(new Uri(enabledImageSource, UriKind.Relative));
            BitmapImage alternateCorrectImage =
                new BitmapImage(new Uri(activeImageSource, UriKind.Relative));
            BitmapImage mouseOverCorrectImage =
                new BitmapImage(new Uri(mouseOverImageSource, UriKind.Relative));
            BitmapImage disabledCorrectImage =
                new BitmapImage(new Uri(disabledImageSource, UriKind.Relative));

            // Runs before the FindResource lookups below, so they see the dictionary it sets on
            // Resources.
            LanguagesManager.SetLanguageDictionary(Resources);
            button = baseButtonView.InitializeButtonImageComponent((string)(FindResource("WhatsAppButtonLabel")),
                                                                   enabledCorrectImage, alternateCorrectImage,
                                                                   mouseOverCorrectImage, disabledCorrectImage,
                                                                   Resources["TransparentImageButton"] as Style);
            MainStackPanel.Children.Add(button);

            // ThreadOption.UIThread marshals the handler onto the UI thread, since it changes
            // button and region state.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>()
                   .Subscribe(HomePageItemSelectedChanged, ThreadOption.UIThread);

            button.Click += ButtonOnClick;
        }

        /// <summary>
        /// Every publication of the event reaches this handler. A matching module name selects this
        /// module; any other name deselects this button if it was selected.
        /// </summary>
        private void HomePageItemSelectedChanged(HomePageItemSelectedEvent homePageItemSelectedEvent)
        {
            if (homePageItemSelectedEvent.ModuleName.Equals(Properties.Resources.WhatsAppTitle))
            {
                ActivateView();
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
            // Only one button stays selected through the application core: the previous one is
            // deselected before this one replaces it.
            IApplicationCore applicationCore = ServiceLocator.Current.GetInstance<IApplicationCore>();
            if (applicationCore.SelectedButton != null)
            {
                applicationCore.SelectedButton.DeSelectButton();
            }
            baseButtonView.SelectButton();
            applicationCore.SelectedButton = baseButtonView;
            var mainCenterRegion = regionManager.Regions["ModulesViewShellRegion"];
            var whatsAppListViewModel = ServiceLocator.Current.GetInstance<IWhatsAppListViewModel>();
            var whatsAppListView = whatsAppListViewModel.View;
            // The list view is added to the region once, keyed by the interface type name, and
            // later selections only reactivate it.
            if (mainCenterRegion.GetView(typeof(IWhatsAppListView).ToString()) == null)
            {
                mainCenterRegion.Add(whatsAppListView, typeof(IWhatsAppListView).ToString());
            }
            mainCenterRegion.Activate(whatsAppListView);
            // Records the active list view model and view on the application core.
            applicationCore.ActivatedListViewModel = whatsAppListViewModel;
            applicationCore.ActivatedListView = whatsAppListView;
        }

        private void ActivateLicenseRegion()
        {
        }

        private void ButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Publishing instead of activating directly routes the click through
            // HomePageItemSelectedChanged, which is also the path that deselects this button when
            // another module is chosen.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Publish(new HomePageItemSelectedEvent { ModuleName = Properties.Resources.WhatsAppTitle});
        }

        private void TabControlSelectedItemChanged(TabControlSelectedItemUpdateEvent obj)
        {
            if (obj.SelectedItemType == typeof(WhatsAppListView))
            {
                baseButtonView.SelectButton();
            }
            else
            {
                if (baseButtonView.ButtonSelected)
                {
                    baseButtonView.DeSelectButton();
                }
            }
        }

        

        #region IWhatsAppButtonView Members

        public IWhatsAppButtonViewModel Model
        {
            get { return DataContext as IWhatsAppButtonViewModel; }
            // Model is stored as the DataContext, so assigning it from the view model makes the
            // view model the binding source.
            set { DataContext = value; }
        }

        #region Event Handlers
        private void WhatsAppButtonView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddModuleButtonResource(WhatsAppModuleButtonUserControl);
        }
        #endregion

        /// <summary>
        /// Disabling sets both the WPF IsEnabled flag and BaseButtonView's own state, plus a
        /// tooltip giving the reason. DisableButtonNoData and EnableButton follow the same three
        /// steps.
        /// </summary>
        public void DisableButtonScanningData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("WhatsAppButtonTooltipScanningWhatsAppData");
            baseButtonView.DisableButton();
        }

        public void DisableButtonNoData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("WhatsAppButtonTooltipNoWhatsAppDataAvailable");
            baseButtonView.DisableButton();
        }

        public void EnableButton()
        {
            button.IsEnabled = true;
            button.ToolTip = (string)FindResource("WhatsAppButtonTooltipWhatsAppDataAvailable");
            baseButtonView.EnableButton();
        }

        #endregion
    }
}
