/*
 * Builds the calendar navigation button and routes its selection through the aggregator's
 * HomePageItemSelectedEvent: a click only publishes that event with the calendars title, and each
 * subscribed instance then either activates the calendars list or deselects its own button.
 * Activation hands selection over through the shared IApplicationCore, which holds the one
 * selected button plus the active list view and view model. The enable and disable methods change
 * the button, its tooltip and the base view's state together.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.ServiceLocation;
using IPhoneRecovery.ApplicationSettings;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.CalendarsModule.CalendarsList;
using IPhoneRecovery.Infrastructure.Behaviours;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.Infrastructure.Services;
using IPhoneRecovery.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace IPhoneRecovery.CalendarsModule.CalendarsButton
{
    /// <summary>
    /// Interaction logic for CalendarsButtonView.xaml
    /// </summary>
    public partial class CalendarsButtonView : ICalendarsButtonView
    {
        /// <summary>
        /// Creates the button and tracks its selected and enabled state. After activation it is
        /// also stored as IApplicationCore.SelectedButton, so other modules deselect it through
        /// that reference.
        /// </summary>
        private readonly BaseButtonView baseButtonView;
        private IEventAggregator eventAggregator;
        private IRegionManager regionManager;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IServiceLocator serviceLocator;
        private IChangeSkinManager changeSkinManager;
        private Button button;

        public CalendarsButtonView(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader, IApplicationSettings applicationSettings, IChangeSkinManager changeSkinManager,
            IRegionManager regionManager, IServiceLocator serviceLocator)
        {
            // CalendarsButtonView_OnInitialized reads this field, so it is set before
            // InitializeComponent, during which WPF may raise Initialized.
            this.changeSkinManager = changeSkinManager;

            InitializeComponent();

            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;

            // Capture Params ...
            this.eventAggregator = eventAggregator;
            this.regionManager = regionManager;
            this.serviceLocator = serviceLocator;
            this.baseButtonView = new BaseButtonView();

            // The registry subkey prefixes every image file name; for a subkey "X" the clicked
            // image is ".../Resources/X_calendar-active.png".
            string registry = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;

            // The selected and highlight states share the same hover image file.
            var selectedImagePath = "/IPhoneRecovery.CalendarsModule;component/Resources/" + registry + "_calendar-hover-current.png";
            var clickedImagePath = "/IPhoneRecovery.CalendarsModule;component/Resources/" + registry + "_calendar-active.png";
            var highLightImagePath = "/IPhoneRecovery.CalendarsModule;component/Resources/" + registry + "_calendar-hover-current.png";
            var disabledImagePath = "/IPhoneRecovery.CalendarsModule;component/Resources/" + registry + "_calendar-disabled.png";

            // Setup Image Variables ...
            var selectedImageBitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(selectedImagePath, UriKind.Relative));
            var clickedImageBitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(clickedImagePath, UriKind.Relative));
            var highLightImageBitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(highLightImagePath, UriKind.Relative));
            var disabledImageBitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(disabledImagePath, UriKind.Relative));

            // The language dictionary is merged before FindResource looks up the label, because
            // FindResource throws when a key is not found.
            LanguagesManager.SetLanguageDictionary(Resources);
            button = this.baseButtonView.InitializeButtonImageComponent(FindResource("CalendarsButtonLabel").ToString(),
                selectedImageBitmap, clickedImageBitmap, highLightImageBitmap, disabledImageBitmap, Resources["TransparentImageButton"] as Style);
            MainStackPanel.Children.Add(button);
            // The click handler only publishes the event, so a click reaches ActivateView through
            // the same subscription as a selection made anywhere else.
            button.Click += ButtonOnClick;

            // subscribe to the HomePageItemSelectedEvent event 
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Subscribe(HomePageItemSelectedChanged, ThreadOption.UIThread);
        }

        public ICalendarsButtonViewModel Model
        {
            get { return DataContext as ICalendarsButtonViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Matches on the module name against the calendars title resource. For any other module
        /// this button is deselected, but only if it is currently selected.
        /// </summary>
        void HomePageItemSelectedChanged(HomePageItemSelectedEvent homePageItemSelectedEvent)
        {
            if (homePageItemSelectedEvent.ModuleName.Equals(IPhoneRecovery.CalendarsModule.Properties.Resources.CalendarsTitle))
            {
                ActivateView();
            }
            else
            {
                if (this.baseButtonView.ButtonSelected)
                {
                    this.baseButtonView.DeSelectButton();
                }
            }
        }

        /// <summary>
        /// Deselects the previous button before selecting this one and recording it; if the
        /// previous button is this one, it is deselected and then selected again.
        /// </summary>
        void ActivateView()
        {
            // Get instance of the selected button based on home page scenario.
            var applicationCore = ServiceLocator.Current.GetInstance<IApplicationCore>();
            if (applicationCore.SelectedButton != null)
            {
                applicationCore.SelectedButton.DeSelectButton();
            }
            this.baseButtonView.SelectButton();
            applicationCore.SelectedButton = this.baseButtonView;

            IRegion workRegion = regionManager.Regions["ModulesViewShellRegion"];

            // The view comes from the view model, so the region holds whatever view that model
            // exposes.
            ICalendarsListViewModel calendarsListViewModel = ServiceLocator.Current.GetInstance<ICalendarsListViewModel>();
            ICalendarsListView view = calendarsListViewModel.View;

            // only add to the region if it does not exist
            if (workRegion.GetView(typeof(ICalendarsListView).ToString()) == null)
            {
                workRegion.Add(view, typeof(ICalendarsListView).ToString());
            }
            workRegion.Activate(view);

            // Pass value to IApplicationCore ...
            applicationCore.ActivatedListViewModel = calendarsListViewModel;
            applicationCore.ActivatedListView = view;
        }

        private void ButtonOnClick(object sender, RoutedEventArgs e)
        {
            this.eventAggregator.GetEvent<HomePageItemSelectedEvent>().Publish(new HomePageItemSelectedEvent { ModuleName = IPhoneRecovery.CalendarsModule.Properties.Resources.CalendarsTitle });
        }

        private void CalendarsButtonView_OnInitialized(object sender, EventArgs e)
        {
            // Registers the control with the skin manager so its button resources follow skin
            // changes.
            changeSkinManager.AddModuleButtonResource(CalendarsModuleButtonUserControl);
        }

        /// <summary>
        /// Both disable methods differ only in the tooltip, which tells the user why the button is
        /// off.
        /// </summary>
        public void DisableButtonScanningData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("CalendarsButtonTooltipScanningCalendarsData");
            this.baseButtonView.DisableButton();
        }
        public void DisableButtonNoData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("CalendarsButtonTooltipNoCalendarsDataAvailable");
            this.baseButtonView.DisableButton();
        }

        /// <summary>
        /// Re-enables the button and restores the tooltip saying calendar data is available.
        /// </summary>
        public void EnableButton()
        {
            button.IsEnabled = true;
            button.ToolTip = (string) FindResource("CalendarsButtonTooltipCalendarsDataAvailable");
            this.baseButtonView.EnableButton();
        }
    }
}
