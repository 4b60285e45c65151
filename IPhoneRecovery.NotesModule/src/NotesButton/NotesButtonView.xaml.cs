/*
 * A WPF user control that shows the notes module's image button and opens the notes list in the
 * shell when it is chosen. The constructor builds the button through BaseButtonView from four
 * images picked by the configured registry subkey, then subscribes to HomePageItemSelectedEvent. A
 * click only publishes that event with the notes title, so clicks and other publishers go through
 * the same handler. That handler either activates the notes view or deselects this button. The
 * view keeps a single selected button in the shared IApplicationCore.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using IPhoneRecovery.ApplicationSettings.Common;
using IPhoneRecovery.Infrastructure.Behaviours;
using IPhoneRecovery.Infrastructure.Events;
using IPhoneRecovery.NotesModule.NotesList;
using IPhoneRecovery.NotesModule.Properties;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Composite;
using System.Windows.Controls.Primitives;
using System.ComponentModel.Design;

namespace IPhoneRecovery.NotesModule.NotesButton
{
    /// <summary>
    /// Interaction logic for NotesButtonView.xaml
    /// </summary>
    public sealed partial class NotesButtonView : UserControl, INotesButtonView
    {
        #region Private fields

        private readonly BaseButtonView baseButtonView;
        private readonly IEventAggregator eventAggregator;
        private IRegionManager regionManager;
        private IApplicationConfigurationLoader applicationConfigurationLoader;
        private IApplicationSettings applicationSettings;
        private IChangeSkinManager changeSkinManager;
        private IServiceLocator serviceLocator;
        private Button button;
        #endregion

        #region Constructor and Initialization



        public NotesButtonView(IEventAggregator eventAggregator, IApplicationConfigurationLoader applicationConfigurationLoader,
            IApplicationSettings applicationSettings, IChangeSkinManager changeSkinManager,
            IRegionManager regionManager, IServiceLocator serviceLocator)
        {
            // Set before InitializeComponent so it is already available to
            // NotesButtonView_OnInitialized, which uses it.
            this.changeSkinManager = changeSkinManager;
            InitializeComponent();

            this.applicationConfigurationLoader = applicationConfigurationLoader;
            this.applicationSettings = applicationSettings;
            this.eventAggregator = eventAggregator;

            this.regionManager = regionManager;

            this.serviceLocator = serviceLocator;
            baseButtonView = new BaseButtonView();

            // The subkey prefixes every image file name, so each configuration picks its own set
            // of images from the module's resources.
            string subKey = applicationConfigurationLoader.getApplicationConfiguration().StrRegistrySubKey;

            string defaultImagePath = "/IPhoneRecovery.NotesModule;component/Resources/" + subKey + "_notes-hover-current.png";
            string selectedImagePath = "/IPhoneRecovery.NotesModule;component/Resources/" + subKey + "_notes-active.png";
            string hoverCurrentImagePath =  "/IPhoneRecovery.NotesModule;component/Resources/" + subKey + "_notes-hover-current.png";
            string disabledImagePath = "/IPhoneRecovery.NotesModule;component/Resources/" + subKey + "_notes-disabled.png";

            // Relative pack URIs resolve against the IPhoneRecovery.NotesModule assembly's
            // embedded resources.
            BitmapImage defaultImage = new BitmapImage(new Uri(defaultImagePath, UriKind.Relative));
            BitmapImage selectedImage = new BitmapImage(new Uri(selectedImagePath, UriKind.Relative));
            BitmapImage hoverCurrentImage = new BitmapImage(new Uri(hoverCurrentImagePath, UriKind.Relative));
            BitmapImage disabledImage = new BitmapImage(new Uri(disabledImagePath, UriKind.Relative));
            // The language dictionary must be merged before FindResource runs, or FindResource
            // throws when the NotesButtonLabel key is not found.
            LanguagesManager.SetLanguageDictionary(this.Resources);
            string notesBtnLabel = (string)this.FindResource("NotesButtonLabel");
            // The `as` cast yields null when the TransparentImageButton resource is not a Style.
            button = baseButtonView.InitializeButtonImageComponent(notesBtnLabel, defaultImage, selectedImage, hoverCurrentImage, disabledImage, this.Resources["TransparentImageButton"] as Style);
            MainStackPanel.Children.Add(button);
            // UIThread delivery lets the handler change WPF controls, which only the dispatcher
            // thread may touch.
            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Subscribe(HomePageItemSelectedChanged, ThreadOption.UIThread);
            button.Click += ButtonOnClick;
        }


        #endregion
        /// <summary>
        /// Any module name other than the localized notes title deselects this button, so
        /// publishers must use exactly that resource string to reach the notes view.
        /// </summary>
        private void HomePageItemSelectedChanged(HomePageItemSelectedEvent homePageItemSelectedEvent)
        {
            if (homePageItemSelectedEvent.ModuleName.Equals(Properties.Resources.NotesTitle))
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

        /// <summary>
        /// Deselects whatever button the core last recorded, which may be this one, and then
        /// selects this one, so only one module button stays highlighted.
        /// </summary>
        private void ActivateView()
        {
            IApplicationCore core = ServiceLocator.Current.GetInstance<IApplicationCore>();
            if (core.SelectedButton != null)
            {
                core.SelectedButton.DeSelectButton();
            }
            baseButtonView.SelectButton();
            core.SelectedButton = baseButtonView;
            IRegion mainCenterRegion = regionManager.Regions["ModulesViewShellRegion"];
            INotesListViewModel vm = ServiceLocator.Current.GetInstance<INotesListViewModel>();
            INotesListView notesListView = vm.View;
            // The view is registered under the interface type's full name and added only once,
            // because Prism regions throw when a second view is added under an existing name.
            if (mainCenterRegion.GetView(typeof(INotesListView).ToString()) == null)
            {
                mainCenterRegion.Add(notesListView, typeof(INotesListView).ToString());
            }
            mainCenterRegion.Activate(notesListView);
            // Stores the view model and view in the core so other parts of the application can
            // reach the currently active list.
            core.ActivatedListViewModel = vm;
            core.ActivatedListView = notesListView;
        }

        private void ActivateLicenseRegion()
        {
        }


        /// <summary>
        /// The click does not activate the view directly. The published event reaches every
        /// subscribed handler, including this control's own.
        /// </summary>
        private void ButtonOnClick(object sender, RoutedEventArgs e)
        {

            eventAggregator.GetEvent<HomePageItemSelectedEvent>().Publish(new HomePageItemSelectedEvent() { ModuleName = Properties.Resources.NotesTitle });
        }

        /// <summary>
        /// Compares against the concrete NotesListView type. Any other selected tab type deselects
        /// the button only if it is currently selected.
        /// </summary>
        private void TabControlSelectedItemChanged(TabControlSelectedItemUpdateEvent obj)
        {
            if (obj.SelectedItemType == typeof(NotesListView))
            {
                baseButtonView.SelectButton();
            }else
            {
                if (baseButtonView.ButtonSelected)
                {
                    baseButtonView.DeSelectButton();
                }
                
            }
            
        }

        #region Public properties and methods

        /// <summary>
        /// A typed view of DataContext. It returns null when DataContext holds another type.
        /// </summary>
        public INotesButtonViewModel Model
        {
            get
            {
                return DataContext as INotesButtonViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        
        #endregion
        #region Weird Notes stuff

        #region XAML Event Handlers

        /// <summary>
        /// Registers the XAML root control with the skin manager so its button resources can be
        /// switched later.
        /// </summary>
        private void NotesButtonView_OnInitialized(object sender, EventArgs e)
        {
            changeSkinManager.AddModuleButtonResource(NotesModuleButtonUserControl);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Both the WPF button and baseButtonView's image state must change together. The three
        /// methods below differ only in the enabled flag and the tooltip resource key.
        /// </summary>
        public void DisableButtonScanningData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("NotesButtonTooltipScanningNotesData");
            baseButtonView.DisableButton();
        }

        public void DisableButtonNoData()
        {
            button.IsEnabled = false;
            button.ToolTip = (string)FindResource("NotesButtonTooltipNoNotesDataAvailable");
            baseButtonView.DisableButton();
        }

        public void EnableButton()
        {
            button.IsEnabled = true;
            button.ToolTip = (string)FindResource("NotesButtonTooltipNotesDataAvailable");
            baseButtonView.EnableButton();
        }

        #endregion
        #endregion
    }
}
